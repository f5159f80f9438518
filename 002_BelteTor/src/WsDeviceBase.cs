/*
 * Connects a device with Ws firmware to DeviceBase. It wraps the WsUsbHidDevice handle, builds the
 * per-device data folders, and converts button assignments between the device's three-byte form
 * and the function-id plus five-byte data form kept in profiles. It also packs the whole macro
 * list into one binary image for the device. LED and macro saving first read what the device
 * already holds and send data only when it differs from the stored state. Free saves profiles and
 * macros before the handle is closed, because macro saving reads from and writes to the device.
 * Several queries here return fixed results and are virtual so derived classes can replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Base class for Ws device.
    /// </summary>
    public class WsDeviceBase : DeviceBase
    {
        /// <summary>
        /// Set by the device-object constructor through an as-cast. CloseDevice checks it for null,
        /// but most other methods call it directly.
        /// </summary>
        public UsbHidDevice.WsUsbHidDevice HidDevice;
        // virtual keys
        protected const int MAX_KEY = 256;

        private uint _keyButtonCount;
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }

        /// <summary>
        /// All three per-key arrays have MAX_KEY (256) entries, so any byte key id can index them.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[MAX_KEY];
        public byte[] KeyButtonIdList
        {
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }

        private bool[] _keyFnState = new bool[MAX_KEY];
        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }

        private bool[] _isPressed = new bool[MAX_KEY];
        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        public WsDeviceBase()
        {
            FwType = FirmwareType.Ws;
        }

        public WsDeviceBase(ushort vid, ushort pid)
            : base(vid, pid)
        {
            FwType = FirmwareType.Ws;
        }

        public WsDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            Initialize(deviceObject);
        }

        public virtual string IdentifyingName
        {
            get;
        }

        /// <summary>
        /// deviceObject must be a WsUsbHidDevice; otherwise the as-cast gives null and the Vid
        /// access below throws.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Ws;

            HidDevice = deviceObject as WsUsbHidDevice;

            string productName = ProductName.Replace(" ", "_");
            // Hex VID and PID followed by the product name with spaces turned into underscores;
            // for example, VID 0x1234, PID 0x00AB and "Game Mouse" give "123400AB_Game_Mouse".
            SerialNumber = string.Format("{0:X4}{1:X4}_{2}", HidDevice.Vid, HidDevice.Pid, productName);

            byte[] firmwareVer;
            // The version is kept only if the read succeeds; bytes {0x01, 0x02} give (1 << 8) + 2
            // = 258.
            if (HidDevice.FirmwareVer(out firmwareVer))
            {
                FwVersion = (firmwareVer[0] << 8) + firmwareVer[1];
            }
        }

        protected const int MAX_REGION = 256;

        protected const int RETRY_TIME = 5;

        /// <summary>
        /// Builds homeDirectiory\serial for device data, a Profile folder inside it, and a shared
        /// Macro folder directly under homeDirectiory. It then opens config.dat in the device
        /// folder as the INI store.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            string serialNumber;
            if (SerialNumber != null && SerialNumber.CompareTo("") != 0)
            {
                serialNumber = string.Format("{0}", SerialNumber);
            }
            else
            {
                // With no serial number, the hex VID+PID pair is used and saved back into
                // SerialNumber, so later calls reuse the same folder.
                SerialNumber = string.Format("{0:X4}{1:X4}", Vid, Pid);
                serialNumber = string.Format("{0}", SerialNumber);
            }

            dataDirectory = string.Format("{0}\\{1}", homeDirectiory, serialNumber);
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            profileDirectory = string.Format("{0}\\Profile", dataDirectory);
            if (!Directory.Exists(profileDirectory))
            {
                Directory.CreateDirectory(profileDirectory);
            }

            // Macros go in one folder under the home directory and are not kept per device.
            macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
            if (!Directory.Exists(macroDirectory))
            {
                Directory.CreateDirectory(macroDirectory);
            }

            configFilePath = string.Format("{0}\\config.dat", dataDirectory);

            Ini = new IniOperator(configFilePath);

            return true;
        }

        public override bool GetHardWare()
        {
            return false;
        }

        /// <summary>
        /// Only after the device accepts the factory reset does it wait two seconds, delete the
        /// profile files on disk and rewrite each profile from the default's function parameters.
        /// If the reset fails, neither disk nor memory is changed.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            bool ret = HidDevice.FactoryReset();
            if (ret)
            {
                System.Threading.Thread.Sleep(2000);
                DeleteAllHarddiskProfile(profileDirectory);
                for (int profileIdIndex = 0; profileIdIndex < ObscProfiles.Count; profileIdIndex++)
                {
                    ObscProfiles[profileIdIndex].CopyFunctionParam(ProfileDefalut);
                    BackupHarddiskProfile(ObscProfiles[profileIdIndex].ID, ObscProfiles[profileIdIndex]);
                }
            }
            return ret;
        }

        public override bool NoticeResetProfile(byte profileId)
        {
            return true;
        }

        public override bool CopyHardWare(DeviceBase device)
        {
            // Delegates to GetHardWare, so overriding that method changes both results.
            return GetHardWare();
        }

        public bool GetKeyFnStatus(ref byte status)
        {
            return false;
        }

        public bool SetKeyFnStatus(byte status)
        {
            return false;
        }

        public override void CloseDevice()
        {
            // The handle is closed only for wired devices; a wireless device keeps it open.
            if (HidDevice != null && !IsWirelessDevice)
            {
                HidDevice.CloseDeviceHandle();
            }
        }

        /// <summary>
        /// Profiles and macros are saved before the handle is closed, because SaveMacros reads from
        /// and writes to HidDevice.
        /// </summary>
        public override void Free()
        {
            // save all profile in system
            SaveProfiles();
            SaveMacros();
            // close device
            CloseDevice();
        }

        // device don't support loading profiles from let device
        public override bool GetProfiles()
        {
            return false;
        }

        /// <summary>
        /// Deep-copies the source device's profiles and takes the backup as a second clone. Each
        /// profile is then renumbered 0..n-1 and the info list is rebuilt to match, so the source's
        /// IDs are never reused.
        /// </summary>
        public override bool CopyProfiles(DeviceBase deviceSrc)
        {
            ObscProfiles = Clone(deviceSrc.ObscProfiles);
            ObscProfileBackup = Clone(_obscProfiles);

            int pos = 0;
            ObservableCollection<ProfileInfomation> profileInfoTemp = new ObservableCollection<ProfileInfomation>();
            foreach (ProfileBase profile in ObscProfiles)
            {
                profile.ID = pos;
                ProfileInfomation info = new ProfileInfomation(pos, profile.ProfileId, profile.Name);
                profileInfoTemp.Add(info);

                pos++;
            }
            // The new collection replaces the old one in a single assignment instead of being
            // changed item by item.
            ObscProfileInfo = profileInfoTemp;

            sel_profile_id = deviceSrc.sel_profile_id;

            return true;
        }

        /// <summary>
        /// Virtual so that a derived device can change how LED commands are sent; this version
        /// forwards to the HID layer unchanged.
        /// </summary>
        public virtual bool HidSetLedEffectCommand(byte profileId, byte ledId, byte efxId, byte brightness, byte flag, byte speed, bool isRandomColor, List<byte> colorList)
        {
            return HidDevice.SetLedEffect(profileId, ledId, efxId, brightness, flag, speed, isRandomColor, colorList);
        }

        public virtual bool HidGetLedEffectCommand(byte profileId, byte ledId, ref byte efxId, ref byte brightness, ref byte flag, ref byte speed, ref bool isRandomColor, ref List<byte> colorList)
        {
            return HidDevice.GetLedEffect(profileId, ledId, ref efxId, ref brightness, ref flag, ref speed, ref isRandomColor, ref colorList);
        }

        /// <summary>
        /// For each LED entry, it reads what the device holds and rewrites the stored values only
        /// when they differ. Two clones are needed because the read overwrites paramTemp through
        /// its ref arguments, while paramTempOrg keeps the stored values. It stops at the first
        /// failed read or write and returns that failure. A device without LEDs returns true with
        /// no traffic.
        /// </summary>
        public override bool CheckAndSetLed(ProfileBase profile)
        {
            bool ret = true;

            if (IsLedDevice)
            {
                foreach (ProfileLedParam param in profile.LedParams)
                {
                    ProfileLedParam paramTemp = Clone(param);
                    ProfileLedParam paramTempOrg = Clone(param);

                    ret = HidGetLedEffectCommand(sel_profile, paramTemp.RegionId
                        , ref paramTemp.ActiveEffect, ref paramTemp.Brightness, ref paramTemp.Flag, ref paramTemp.Speed, ref paramTemp.IsRandomColor, ref paramTemp.ColorList);
                    if (ret)
                    {
                        // Brightness is compared on its own in addition to Compare.
                        if (!paramTemp.Compare(paramTempOrg) || paramTemp.Brightness != paramTempOrg.Brightness)
                        {
                            ret = HidSetLedEffectCommand(sel_profile, paramTempOrg.RegionId
                                , paramTempOrg.ActiveEffect, paramTempOrg.Brightness, paramTempOrg.Flag, paramTempOrg.Speed, paramTempOrg.IsRandomColor, paramTempOrg.ColorList);
                        }
                    }

                    if (!ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        protected override bool SetProfileActive(byte profileId, byte oldId)
        {
            bool ret = true;
            // No command is sent when the requested profile is already the active one, and that
            // case returns true.
            if (profileId != oldId)
            {
                ret = HidDevice.SetProfileActive(profileId);
            }
            return ret;
        }

        /// <summary>
        /// Always gives an empty collection and returns false in this class.
        /// </summary>
        public virtual bool GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
            return false;
        }

        public virtual bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            return false;
        }

        public virtual bool SaveMemorryProfileFunction(ProfileBase Param, ProfileBase ParamOnboard)
        {
            return false;
        }

        public override bool SaveProfiles()
        {
            return true;
        }

        /// <summary>
        /// Converts a macro's TheId to its position in ObscMacroPkg. With TheIds [5, 9, 7], an idIn
        /// of 9 gives 1. An id that is not found gives the package count (3 here).
        /// </summary>
        void TgMacroIdToWsMacroId(byte idIn, out byte idOut)
        {
            idOut = 0;
            foreach (MacroPackage pkt in ObscMacroPkg)
            {
                if (pkt.macroInfo.TheId == idIn)
                {
                    break;
                }
                idOut++;
            }
        }

        /// <summary>
        /// Reverse lookup from position to TheId. With TheIds [5, 9, 7], an idIn of 2 gives 7, and
        /// any position outside the list gives 0.
        /// </summary>
        void WsMacroIdToTgMacroId(byte idIn, out byte idOut)
        {
            idOut = 0;
            if (idIn < ObscMacroPkg.Count)
                idOut = ObscMacroPkg[idIn].macroInfo.TheId;
        }

        /// <summary>
        /// The first byte of wsData selects the function group, and the remaining bytes fill the
        /// five-byte data array. Any group not listed leaves functionId 0 with all data bytes zero.
        /// </summary>
        protected void WsKeyToTgKey(byte[] wsData, out byte functionId, out byte[] data)
        {
            data = new byte[5];
            if (wsData[0] == 0x10) // DPI
            {
                functionId = 0x01; //FID_DEFKEY;
                // The device stores DPI as a power of two and the profile stores a step number:
                // wsData[1] = 4 gives log2(4) + 1 = 3.
                data[0] = (byte)(Math.Log(wsData[1]) / Math.Log(2) + 1);
            }
            else if (wsData[0] == 0x20) // general function
            {
                // With both bytes zero the key is unassigned. A lone key code goes to data[1] with
                // data[0] left at 0, and otherwise both bytes are copied in order.
                if (wsData[1] == 0)
                {
                    if (wsData[2] == 0)
                    {
                        functionId = 0x00; //FID_NULL
                    }
                    else
                    {
                        functionId = 0x06; //FID_KEY
                        data[1] = wsData[2];
                    }
                }
                else
                {
                    functionId = 0x06; //FID_KEY
                    data[0] = wsData[1];
                    data[1] = wsData[2];
                }
            }
            else if (wsData[0] == 0x30) // Consumer
            {
                functionId = 0x08;  //FID_CK
                // The two consumer bytes are swapped between the two forms; TgKeyToWsKey swaps
                // them back.
                data[1] = wsData[1];
                data[0] = wsData[2];
            }
            else if (wsData[0] == 0x40) // Media
            {
                functionId = 0x07;  // media key
                // Media keys keep their code with bit 7 set, so they can be told apart from
                // ordinary consumer codes.
                data[0] = (byte)((wsData[1] | 0x80));
            }
            else if (wsData[0] == 0x70) // Macro
            {
                // A third byte of 1 or 2 selects speed or repeat mode, and any other value is a
                // plain macro with data[1] set to 1. The device's macro position is then turned
                // back into a TheId.
                if (wsData[2] == 0x01)
                {
                    functionId = 0x0D;  //FID_MACRO_SPEED
                }
                else if (wsData[2] == 0x02)
                {
                    functionId = 0x0E;  //FID_MACRO_REPEAT
                }
                else
                {
                    functionId = 0x0C;  //FID_MACRO
                    data[1] = 0x01;
                }

                byte macroId = 0;
                WsMacroIdToTgMacroId(wsData[1], out macroId);
                data[0] = macroId;
            }
            else if (wsData[0] == 0x71) // Macro mouse
            {
                // For this form the device's third byte is passed through unchanged as data[1].
                byte macroId = 0;
                WsMacroIdToTgMacroId(wsData[1], out macroId);
                functionId = 0x0C;  //FID_MACRO
                data[0] = macroId;
                data[1] = wsData[2];
            }
            else if (wsData[0] == 0xA0)
            {
                // Only sub-code 1 is mapped; any other sub-code leaves data[0] at 0.
                functionId = 0x0A;  //FID_FUNCTION
                if (wsData[1] == 0x01)
                {
                    data[0] = 0x4D;  //FUNC_DEFSNIPER
                }
            }
            else
            {
                functionId = 0x00;  //FID_NULL
            }
        }

        /// <summary>
        /// Reverse of WsKeyToTgKey. A functionId that is not handled, or function 0x0A with another
        /// data[0], leaves wsData as three zero bytes. Macro functions store the macro's position
        /// in ObscMacroPkg, not its TheId.
        /// </summary>
        protected void TgKeyToWsKey(byte functionId, byte[] data, out byte[] wsData)
        {
            wsData = new byte[3];

            if (functionId == 0x00)
            {
                wsData[0] = 0x20;
            }
            else if (functionId == 0x01)
            {
                wsData[0] = 0x10;
                // Step back to a power of two: data[0] = 3 gives 2^(3 - 1) = 4, matching the DPI
                // branch of WsKeyToTgKey.
                wsData[1] = (byte)Math.Pow(2, data[0] - 1);
            }
            else if (functionId == 0x06)
            {
                wsData[0] = 0x20;
                wsData[1] = data[0];
                wsData[2] = data[1];
            }
            else if (functionId == 0x08)
            {
                wsData[0] = 0x30;
                wsData[1] = data[1];
                wsData[2] = data[0];
            }
            else if (functionId == 0x07)
            {
                wsData[0] = 0x40;
                // Keeps only the low four bits, so 0x83 is sent as 0x03; WsKeyToTgKey sets bit 7
                // again when reading.
                wsData[1] = (byte)(0x0F & data[0]);
            }
            else if (functionId == 0x0C)
            {
                byte macroId;
                TgMacroIdToWsMacroId(data[0], out macroId);
                // Function 0x0C returns as 0x71 with data[1] as the third byte. Speed (0x0D) and
                // repeat (0x0E) use 0x70 with 1 or 2. A device entry of 0x70 with any other third
                // byte therefore reads as 0x0C and is written back as 0x71.
                wsData[0] = 0x71;
                wsData[1] = macroId;
                wsData[2] = data[1];
            }
            else if (functionId == 0x0D)
            {
                byte macroId;
                TgMacroIdToWsMacroId(data[0], out macroId);
                wsData[0] = 0x70;
                wsData[1] = macroId;
                wsData[2] = 0x01;
            }
            else if (functionId == 0x0E)
            {
                byte macroId;
                TgMacroIdToWsMacroId(data[0], out macroId);
                wsData[0] = 0x70;
                wsData[1] = macroId;
                wsData[2] = 0x02;
            }
            else if (functionId == 0x0F)
            {
                // Function 0x0F has no branch in WsKeyToTgKey; it is written as form 0x71 with a
                // third byte of 1, which reads back as 0x0C.
                byte macroId;
                TgMacroIdToWsMacroId(data[0], out macroId);
                wsData[0] = 0x71;
                wsData[1] = macroId;
                wsData[2] = 0x01;
            }
            else if (functionId == 0x0A)
            {
                if (data[0] == 0x4D) // function defsniper
                {
                    wsData[0] = 0xA0;
                    wsData[1] = 1;
                }
            }
        }

        /// <summary>
        /// Returns false when the assignment can be stored on the device and true otherwise. Null,
        /// normal-key and the four macro functions are always storable. DPI is storable only for
        /// steps 1 to 5. Consumer keys are storable only for the listed data pairs, or for the
        /// listed data[1] values whatever data[0] is. Media keys are storable only for 0x81 to
        /// 0x83, and every other function id returns true.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile)
        {
            bool ret = true;
            if (Param.FunctionId == 0x00)  // null function
            {
                ret = false;
            }
            else if (Param.FunctionId == 0x01)  // dpi
            {
                if (Param.Data[0] > 0 && Param.Data[0] <= 5)  // 5 dpi sections
                {
                    ret = false;
                }
            }
            else if (Param.FunctionId == 0x06)  // normal key group 
            {
                ret = false;
            }
            else if (Param.FunctionId == 0x08)  // consumer key
            {
                if ((Param.Data[0] == 0x01 && Param.Data[1] == 0x83)
                    || (Param.Data[0] == 0x01 && Param.Data[1] == 0x92)
                    || (Param.Data[0] == 0x01 && Param.Data[1] == 0x8A)
                    || (Param.Data[0] == 0x01 && Param.Data[1] == 0x94)
                    || (Param.Data[0] == 0x02 && Param.Data[1] == 0x23)
                    || (Param.Data[0] == 0x02 && Param.Data[1] == 0x21)
                    || (Param.Data[1] == 0xE2)
                    || (Param.Data[1] == 0xE9)
                    || (Param.Data[1] == 0xEA)
                    || (Param.Data[1] == 0xCD)
                    || (Param.Data[1] == 0xB7))
                {
                    ret = false;
                }
            }
            else if (Param.FunctionId == 0x07)  // media key
            {
                if ((Param.Data[0] == 0x81) || (Param.Data[0] == 0x82) || (Param.Data[0] == 0x83))
                    ret = false;
            }
            else if (Param.FunctionId == 0x0C)  // macro function
            {
                ret = false;
            }
            else if (Param.FunctionId == 0x0D)
            {
                ret = false;
            }
            else if (Param.FunctionId == 0x0E)
            {
                ret = false;
            }
            else if (Param.FunctionId == 0x0F)
            {
                ret = false;
            }
            return ret;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            return false;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return false;
        }

        /// <summary>
        /// Copies the default profile's normal and Fn button entries into the selected profile,
        /// position by position, wherever they differ. Both target lists must be at least as long
        /// as the default lists. The result is true only if a normal button changed; Fn changes
        /// alone return false. Nothing happens, not even the base call, when HidDevice is null.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool ret = false;

            List<ProfileKeyButtonParam> profileParam = ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> profileFnParam = ObscProfiles[sel_profile_id].FnButtonsParam;

            int pos = 0;
            if (HidDevice != null)
            {
                foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
                {
                    if (!param.Compare(profileParam[pos]))
                    {
                        ret = true;

                        profileParam[pos].FunctionId = param.FunctionId;
                        profileParam[pos].KeyId = param.KeyId;
                        // string.Format gives a new string and turns a null value into an empty
                        // string.
                        profileParam[pos].Context = string.Format("{0}", param.Context);
                        profileParam[pos].Name = string.Format("{0}", param.Name);
                        profileParam[pos].CopyParam(param.Data);
                    }

                    pos++;
                }

                pos = 0;
                foreach (ProfileKeyButtonParam param in ProfileDefalut.FnButtonsParam)
                {
                    if (!param.Compare(profileFnParam[pos]))
                    {
                        profileFnParam[pos].FunctionId = param.FunctionId;
                        profileFnParam[pos].KeyId = param.KeyId;
                        profileFnParam[pos].Context = string.Format("{0}", param.Context);
                        profileFnParam[pos].Name = string.Format("{0}", param.Name);
                        profileFnParam[pos].CopyParam(param.Data);
                    }

                    pos++;
                }

                base.SetFunctionDefault();
            }

            return ret;
        }

        /// <summary>
        /// Restores the selected profile's normal and Fn button entries from ObscProfileBackup in
        /// the same way, after the base class has run its own backup step. As with the defaults,
        /// only normal-button changes make the result true.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            bool ret = false;

            if (HidDevice != null)
            {
                base.SetFunctionBackup();

                int pos = 0;
                List<ProfileKeyButtonParam> profileParam = ObscProfiles[sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> profileFnParam = ObscProfiles[sel_profile_id].FnButtonsParam;
                List<ProfileKeyButtonParam> profileBackupParam = ObscProfileBackup[sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> profileBackuFnParam = ObscProfileBackup[sel_profile_id].FnButtonsParam;

                foreach (ProfileKeyButtonParam param in profileBackupParam)
                {
                    if (!param.Compare(profileParam[pos]))
                    {
                        ret = true;
                        profileParam[pos].FunctionId = param.FunctionId;
                        profileParam[pos].KeyId = param.KeyId;
                        profileParam[pos].Context = string.Format("{0}", param.Context);
                        profileParam[pos].Name = string.Format("{0}", param.Name);
                        profileParam[pos].CopyParam(param.Data);
                    }

                    pos++;
                }

                pos = 0;
                foreach (ProfileKeyButtonParam param in profileBackuFnParam)
                {
                    if (!param.Compare(profileFnParam[pos]))
                    {
                        profileFnParam[pos].FunctionId = param.FunctionId;
                        profileFnParam[pos].KeyId = param.KeyId;
                        profileFnParam[pos].Context = string.Format("{0}", param.Context);
                        profileFnParam[pos].Name = string.Format("{0}", param.Name);
                        profileFnParam[pos].CopyParam(param.Data);
                    }

                    pos++;
                }
            }

            return ret;
        }

        public virtual bool CheckAndSetKeys(ProfileBase profile)
        {
            return true;
        }

        /// <summary>
        /// Reads a delay at orgData[id] and writes it, divided by 10, big-endian into newData[pos +
        /// 2] and newData[pos + 3]. The byte at id + 2 sets the width of the source value: 0x0A for
        /// one byte, 0x0B for two and 0x0C for three. pos always advances by 4, while id advances
        /// by 4, 5 or 6, or by 2 for an unknown marker or when the data ends.
        /// </summary>
        private void CheckMacroDelay(byte[] newData, byte[] orgData, ref int pos, ref int id)
        {
            int orgDataLen = orgData.Length;

            if ((id + 2) < orgDataLen)
            {
                if (orgData[id + 2] == 0x0A)
                {
                    newData[pos + 2] = (byte)(0);
                    newData[pos + 3] = (byte)(orgData[id + 3] / 10);
                    pos += 4;
                    id += 4;
                }
                else if (orgData[id + 2] == 0x0B)
                {
                    // Example: bytes 0x03 0xE8 give 1000, divided by 10 is 100, which is written
                    // as 0x00 0x64.
                    int tempValue = (orgData[id + 3] << 8) + orgData[id + 4];
                    tempValue = tempValue / 10;

                    newData[pos + 2] = (byte)(tempValue >> 8);
                    newData[pos + 3] = (byte)(tempValue & 0xFF);
                    pos += 4;
                    id += 5;
                }
                else if (orgData[id + 2] == 0x0C)
                {
                    int tempValue = (orgData[id + 3] << 16) + (orgData[id + 4] << 8) + orgData[id + 5];
                    tempValue = tempValue / 10;

                    // Only the low 16 bits are written, so a three-byte value above 655350 loses
                    // its high bits.
                    newData[pos + 2] = (byte)(tempValue >> 8);
                    newData[pos + 3] = (byte)(tempValue & 0xFF);
                    pos += 4;
                    id += 6;
                }
                else
                {
                    pos += 4;
                    id += 2;
                }
            }
            else
            {
                pos += 4;
                id += 2;
            }
        }

        /// <summary>
        /// Counts only button, key-make and key-break events, so delays add nothing. For the same
        /// steps this equals the count MacroToByte writes at the start of each macro.
        /// </summary>
        public static int GetValidActionCount(ObservableCollection<MacroData> macroDatas)
        {
            int validActionCount = 0;
            foreach (MacroData macro in macroDatas)
            {
                switch ((EventIndex)macro.EventId)
                {
                    case EventIndex.BUTTON: validActionCount++; break;
                    case EventIndex.KEY_MAKE: validActionCount++; break;
                    case EventIndex.KEY_BREAK: validActionCount++; break;
                    case EventIndex.DELAY_1:
                    default: break;
                }
            }
            return validActionCount;
        }

        /// <summary>
        /// Bit 7 of the action marks a press (0x81) and a clear bit marks a release (0x01). The
        /// button number becomes a single-bit mask: code 0 gives 0x01 and code 3 gives 0x08.
        /// </summary>
        private void ParseMouseKeyCode(int inCode, bool isKeyDown, out byte action, out byte outCode)
        {
            if (isKeyDown)
            {
                action = 0x81;
            }
            else
            {
                action = 0x01;
            }

            int keyCode = inCode & 0xFF;
            outCode = (byte)Math.Pow(2, keyCode);
        }

        /// <summary>
        /// Codes 224 to 231 become action 0x09 with the single bit 1 &lt;&lt; (code - 224), so 226
        /// gives 0x04. Every other code uses action 0x0A and is passed through unchanged.
        /// </summary>
        private void ParseKeyCode(int inCode, out byte action, out byte outCode)
        {
            if (inCode == 224)
            {
                action = 0x09;
                outCode = 0x01;
            }
            else if (inCode == 225)
            {
                action = 0x09;
                outCode = 0x02;
            }
            else if (inCode == 226)
            {
                action = 0x09;
                outCode = 0x04;
            }
            else if (inCode == 227)
            {
                action = 0x09;
                outCode = 0x08;
            }
            else if (inCode == 228)
            {
                action = 0x09;
                outCode = 0x10;
            }
            else if (inCode == 229)
            {
                action = 0x09;
                outCode = 0x20;
            }
            else if (inCode == 230)
            {
                action = 0x09;
                outCode = 0x40;
            }
            else if (inCode == 231)
            {
                action = 0x09;
                outCode = 0x80;
            }
            else
            {
                action = 0x0A;
                outCode = (byte)inCode;
            }
        }

        /// <summary>
        /// Builds the device macro image. It starts with a 16-byte header, followed by one two-byte
        /// little-endian offset per macro and then the macro bodies in list order. Each body is a
        /// four-byte little-endian count of key and button events followed by four-byte records: a
        /// two-byte little-endian delay waited before the action, the action byte and the code
        /// byte. An empty list gives a zero-length array, which SaveMacros treats as nothing to
        /// send.
        /// </summary>
        private void MacroToByte(ObservableCollection<MacroPackage> macroPackages, out byte[] writeData)
        {
            int macroCount = macroPackages.Count;
            if (macroCount > 0)
            {
                List<byte> macroBuffer = new List<byte>();

                for (int i = 0; i < 16; i++)
                {
                    macroBuffer.Add((byte)0);
                }

                // Two fixed marker bytes open the header; bytes 2-3 later get the total length and
                // bytes 4-5 the macro count, both little-endian.
                macroBuffer[0] = 0xAA;
                macroBuffer[1] = 0x55;

                macroBuffer[4] = (byte)(macroCount & 0xFF);
                macroBuffer[5] = (byte)((macroCount >> 8) & 0xFF);

                List<byte[]> macroList = new List<byte[]>();
                foreach (MacroPackage pkt in macroPackages)
                {
                    List<byte> tempMacroBuffer = new List<byte>();
                    int validActionCount = 0;

                    int stepNum = pkt.macroData.Count;
                    for (int j = 0; j < stepNum; j++)
                    {
                        int tempBufferSize = tempMacroBuffer.Count;
                        if (pkt.macroData[j].EventId == (byte)EventIndex.BUTTON)
                        {
                            byte action;
                            byte outCode;
                            ParseMouseKeyCode(pkt.macroData[j].Keycode, pkt.macroData[j].Keydown, out action, out outCode);

                            // The buffer length is always even. A length that is a multiple of 4
                            // means no delay is pending, so a zero delay is written first. A
                            // length of 2 modulo 4 means the last two bytes are a pending delay
                            // that this action completes.
                            if ((tempBufferSize % 4) == 0)
                            {
                                tempMacroBuffer.Add(0x00);
                                tempMacroBuffer.Add(0x00);
                                tempMacroBuffer.Add(action);
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                            else if ((tempBufferSize % 4) == 2)
                            {
                                tempMacroBuffer.Add(action);
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                        }
                        else if (pkt.macroData[j].EventId == (byte)EventIndex.KEY_MAKE)
                        {
                            byte action;
                            byte outCode;
                            ParseKeyCode(pkt.macroData[j].Keycode, out action, out outCode);

                            if ((tempBufferSize % 4) == 0)
                            {
                                tempMacroBuffer.Add(0x00);
                                tempMacroBuffer.Add(0x00);
                                // Key presses set bit 7 of the action and releases leave it clear,
                                // the same convention as mouse buttons.
                                tempMacroBuffer.Add((byte)(action | 0x80));
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                            else if ((tempBufferSize % 4) == 2)
                            {
                                tempMacroBuffer.Add((byte)(action | 0x80));
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                        }
                        else if (pkt.macroData[j].EventId == (byte)EventIndex.KEY_BREAK)
                        {
                            byte action;
                            byte outCode;
                            ParseKeyCode(pkt.macroData[j].Keycode, out action, out outCode);

                            if ((tempBufferSize % 4) == 0)
                            {
                                tempMacroBuffer.Add(0x00);
                                tempMacroBuffer.Add(0x00);
                                tempMacroBuffer.Add(action);
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                            else if ((tempBufferSize % 4) == 2)
                            {
                                tempMacroBuffer.Add(action);
                                tempMacroBuffer.Add(outCode);
                                validActionCount++;
                            }
                        }
                        else if ((pkt.macroData[j].EventId == (byte)EventIndex.DELAY_1)
                             || (pkt.macroData[j].EventId == (byte)EventIndex.DELAY_2)
                             || (pkt.macroData[j].EventId == (byte)EventIndex.DELAY_3))
                        {
                            // Consecutive delays add up in the pending pair: a pending 300 plus
                            // 500 gives 800 (0x20 0x03). Only the low 16 bits are kept.
                            if (tempBufferSize >= 4)
                            {
                                if ((tempBufferSize % 4) == 0)
                                {
                                    int tempDelay = (int)pkt.macroData[j].DelayValue;
                                    tempMacroBuffer.Add((byte)(tempDelay & 0xFF));
                                    tempMacroBuffer.Add((byte)((tempDelay >> 8) & 0xFF));
                                }
                                else if ((tempBufferSize % 4) == 2)
                                {
                                    int tempDelay = ((tempMacroBuffer[tempBufferSize - 1]) << 8) + tempMacroBuffer[tempBufferSize - 2];
                                    tempDelay += (int)pkt.macroData[j].DelayValue;
                                    tempMacroBuffer[tempBufferSize - 2] = (byte)(tempDelay & 0xFF);
                                    tempMacroBuffer[tempBufferSize - 1] = (byte)((tempDelay >> 8) & 0xFF);
                                }
                            }
                            else if (tempBufferSize == 2)
                            {
                                int tempDelay = ((tempMacroBuffer[tempBufferSize - 1]) << 8) + tempMacroBuffer[tempBufferSize - 2];
                                tempDelay += (int)pkt.macroData[j].DelayValue;
                                tempMacroBuffer[tempBufferSize - 2] = (byte)(tempDelay & 0xFF);
                                tempMacroBuffer[tempBufferSize - 1] = (byte)((tempDelay >> 8) & 0xFF);
                            }
                            else
                            {
                                // Reached only with an empty buffer, so the delay becomes the
                                // leading delay of the first record. A delay left at the end of a
                                // macro stays as a trailing two-byte pair.
                                tempMacroBuffer.Clear();

                                int tempDelay = (int)pkt.macroData[j].DelayValue;
                                tempMacroBuffer.Add((byte)(tempDelay & 0xFF));
                                tempMacroBuffer.Add((byte)((tempDelay >> 8) & 0xFF));
                            }
                        }
                    }

                    // The action count goes in front of the records only after the whole macro has
                    // been built.
                    tempMacroBuffer.Insert(0, (byte)(validActionCount & 0xFF));
                    tempMacroBuffer.Insert(1, (byte)((validActionCount >> 8) & 0xFF));
                    tempMacroBuffer.Insert(2, (byte)((validActionCount >> 16) & 0xFF));
                    tempMacroBuffer.Insert(3, (byte)((validActionCount >> 24) & 0xFF));
                    macroList.Add(tempMacroBuffer.ToArray());
                }

                int macroOffset = 0;
                for (int i = 0; i < macroCount; i++)
                {
                    // Offsets are counted from the start of the image. With two bodies of 12 and 8
                    // bytes, they are 16 + 4 = 20 and 32, and the total length is 40.
                    int tempPos = 16 + macroCount * 2 + macroOffset;
                    macroBuffer.Add((byte)(tempPos & 0xFF));
                    macroBuffer.Add((byte)((tempPos >> 8) & 0xFF));

                    macroOffset += macroList[i].Length;
                }

                for (int seq = 0; seq < macroCount; seq++)
                {
                    for (int seqI = 0; seqI < macroList[seq].Length; seqI++)
                    {
                        macroBuffer.Add(macroList[seq][seqI]);
                    }
                }

                int macroLength = macroBuffer.Count;
                macroBuffer[2] = (byte)(macroLength & 0xFF);
                macroBuffer[3] = (byte)((macroLength >> 8) & 0xFF);

                writeData = macroBuffer.ToArray();
            }
            else
            {
                writeData = new byte[0];
            }
        }

        /// <summary>
        /// Sends the macro image only when it differs from what the device returns; if the read
        /// fails, nothing is written and false is returned. It then resets any current-profile
        /// button whose macro function refers to a TheId no longer in ObscMacroPkg, and passes the
        /// profile to CheckAndSetKeys. The return value covers only the macro transfer.
        /// </summary>
        public override bool SaveMacros()
        {
            bool ret = true;

            byte[] writeData;
            MacroToByte(ObscMacroPkg, out writeData);

            if (writeData.Length != 0)
            {
                int retLength;
                byte[] retData;

                ret = HidDevice.GetAllMacroData(out retLength, out retData);
                if (ret && !writeData.SequenceEqual(retData))
                {
                    ret = HidDevice.SetAllMacroData(writeData);
                }
            }

            int keyNum = CurrentProfile.ButtonsParam.Count;
            for (int i = 0; i < keyNum; i++)
            {
                ProfileKeyButtonParam param = CurrentProfile.ButtonsParam[i];
                // Function ids 0x0C to 0x0F are the macro family, and data[0] holds the macro's
                // TheId.
                if (param.FunctionId >= 0x0C && param.FunctionId <= 0x0F)
                {
                    byte macroId = param.Data[0];
                    if (ObscMacroPkg.FirstOrDefault(item => item.macroInfo.TheId == macroId) == null)
                    {
                        param.FunctionId = ProfileDefalut.ButtonsParam[i].FunctionId;
                        // The button gets the default function id and the first five data bytes,
                        // found by position, so ProfileDefalut must have at least as many buttons
                        // as the current profile.
                        Buffer.BlockCopy(ProfileDefalut.ButtonsParam[i].Data, 0, param.Data, 0, 5);
                    }
                }
            }

            // Virtual and returns true in this class; its result is not used here.
            CheckAndSetKeys(CurrentProfile);

            return ret;
        }

        public override void SetDeviceMode(DeviceMode mode)
        {
        }

        public override void GetDeviceMode(ref byte mode)
        {
        }
    }
}
