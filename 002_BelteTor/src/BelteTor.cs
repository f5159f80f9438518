/*
 * Manages a sensor's lift-off calibration profiles as extension methods on the calibration
 * interfaces, plus a bindable travel label. Profiles live in the sensor's CalibrationParams list
 * and are mirrored on disk as one XML file per index, with the selected index kept in an ini file.
 * Loading fills the list from disk or seeds five defaults, and the edit, select and delete methods
 * change the in-memory list, send the active profile to the mouse's HID device through
 * SetSensorLiftedSettingV2, then rewrite the whole folder. Device calls return false when the
 * mouse has no HidDevice, but the disk save still runs.
 */
using LangLibrary;
using System;
using System.Collections.Generic;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
    public static class SensorCalibrateInterface
    {
        public static void GetSensorCalibrationParameterFromHarddisk<T>(this T sensor)
            where T : ISensorCalibrate
        {
            string filePath;
            List<string> fileList;

            // The list is cleared first so that repeated loads replace profiles rather than append
            // duplicates.
            sensor.CalibrationParams.Clear();
            if (System.IO.Directory.Exists(sensor.SensorParameterPath))
            {
                // Only the files this call finds are read, and a file that fails to decode is
                // logged and skipped, so one corrupt profile does not abort the load.
                FileOperator.FindFiles(out fileList, sensor.SensorParameterPath, SensorInterface.FILE_EXT, true, true, false);

                foreach (string filename in fileList)
                {
                    try
                    {
                        CalibrationParam param = XmlHelper.DecodeXml<CalibrationParam>(filename);
                        sensor.CalibrationParams.Add(param);
                    }
                    catch (Exception e)
                    {
                        DeviceBase.DebugString(string.Format("{0}", e));
                    }
                }
            }

            // The defaults are used only when no file was read, which covers a missing folder, an
            // empty folder or a folder where every file failed to decode.
            if (sensor.CalibrationParams.Count == 0)
            {
                CalibrationParam param = null;
                int num = 0;

                param = new CalibrationParam("Defalut", 0x01, 0x01, new byte[3] { 0x00, 0x00, 0x00 }, false);
                sensor.CalibrationParams.Add(param);

                param = new CalibrationParam("Black", 0x01, 0x01, new byte[3] { 0x33, 0x0C, 0x30 }, false);
                sensor.CalibrationParams.Add(param);

                param = new CalibrationParam("White", 0x01, 0x01, new byte[3] { 0x2E, 0x0C, 0x30 }, false);
                sensor.CalibrationParams.Add(param);

                param = new CalibrationParam("Gray", 0x01, 0x01, new byte[3] { 0x19, 0x0C, 0x30 }, false);
                sensor.CalibrationParams.Add(param);

                param = new CalibrationParam("Figure", 0x01, 0x01, new byte[3] { 0x0D, 0x0C, 0x30 }, false);
                sensor.CalibrationParams.Add(param);

                num = 0;
                foreach (var tempParam in sensor.CalibrationParams)
                {
                    // The index is zero-padded to two digits, so entry 3 is written to
                    // "<path>\03.<ext>", the same naming the save method uses.
                    filePath = string.Format("{0}\\{1:D2}.{2}", sensor.SensorParameterPath, num, SensorInterface.FILE_EXT);
                    XmlHelper.SaveObjectAsXml<CalibrationParam>(sensor.CalibrationParams[num], filePath);
                    num++;
                }
            }

            filePath = string.Format("{0}\\config.ini ", sensor.SensorParameterPath);
            IniOperator ini = new IniOperator(filePath);

            string value;
            // The current SelectedId is passed as the fallback, so a missing key keeps the
            // in-memory selection; a stored value that is not an integer makes int.Parse throw.
            value = ini.GetValue("SensorCalibrition", "SelectedId", sensor.SensorCalibritionSelectedId.ToString());

            sensor.SensorCalibritionSelectedId = int.Parse(value);
        }

        /// <summary>
        /// Called after every change so the folder always holds exactly the list's current contents
        /// as consecutive indices.
        /// </summary>
        private static void SaveSensorCalibrationParameterToHarddisk<T>(this T sensor)
            where T : ISensorCalibrate
        {
            string filePath;

            if (!System.IO.Directory.Exists(sensor.SensorParameterPath))
            {
                System.IO.Directory.CreateDirectory(sensor.SensorParameterPath);
            }


            // Existing profile files are deleted first; otherwise, after a deletion, the file for
            // the old last index would survive and reappear on the next load.
            FileOperator.FindFiles(out List<string> fileList, sensor.SensorParameterPath, SensorInterface.FILE_EXT, true, true, false);
            foreach (string file in fileList)
            {
                System.IO.File.Delete(file);
            }

            var num = sensor.CalibrationParams.Count;
            for (int i = 0; i < num; i++)
            {
                filePath = string.Format("{0}\\{1:D2}.{2}", sensor.SensorParameterPath, i, SensorInterface.FILE_EXT);
                XmlHelper.SaveObjectAsXml<CalibrationParam>(sensor.CalibrationParams[i], filePath);
            }

            filePath = string.Format("{0}\\config.ini ", sensor.SensorParameterPath);
            IniOperator ini = new IniOperator(filePath);

            ini.SetValue("SensorCalibrition", "SelectedId", sensor.SensorCalibritionSelectedId.ToString());
        }

        public static CalibrationParam GetCurrentCalibrationParam<T>(this T sensor)
            where T : ISensorCalibrate
        {
            // Indexes the list directly, so SelectedId must be within 0..Count-1; the load and
            // delete paths keep it there, but AddSensorCalibrationParam can set it past the end.
            return sensor.CalibrationParams[sensor.SensorCalibritionSelectedId];
        }

        public static CalibrationParam GetCalibrationParam<T>(this T sensor, int id)
            where T : ISensorCalibrate
        {
            return sensor.CalibrationParams[id];
        }

        public static bool GetSensorLiftedSettingV2<T>(this T sensor, byte sensorId, byte mode,
                                                       ref byte distanceL, ref byte distanceH, ref byte[] data)
            where T : ISensorCalibrate
        {
            bool flag = false;
            // Callers must pass a TgMouse: for any other ISensorCalibrate the cast gives null and
            // the next line dereferences it.
            TgMouse mouse = sensor as TgMouse;

            if (mouse.HidDevice != null)
            {
                if (mode == 0)
                {
                    // A fresh buffer of ParamLength bytes replaces whatever the caller passed
                    // before it is handed to the device call by ref.
                    data = new byte[sensor.ParamLength];
                }
                else
                {
                    data = new byte[sensor.ParamLength];
                }
                flag = mouse.HidDevice.GetSensorLiftedSettingV2(sensorId, mode, ref distanceL, ref distanceH, ref data);
            }

            return flag;
        }

        public static bool SetSensorLiftedSettingV2<T>(this T sensor, byte sensorId, byte mode,
                                                        byte distanceL, byte distanceH, byte[] data)
            where T : ISensorCalibrate
        {
            bool flag = false;
            TgMouse mouse = sensor as TgMouse;

            if (mouse.HidDevice != null)
            {
                // In mode 0, which the profile methods choose for profile index 0, the caller's
                // data is replaced by ParamLength zero bytes before sending.
                if (mode == 0)
                {
                    data = new byte[sensor.ParamLength];
                }
                flag = mouse.HidDevice.SetSensorLiftedSettingV2(sensorId, mode, distanceL, distanceH, data);
            }

            return flag;
        }

        public static bool GetSensorManualCalibration<T>(this T sensor, byte stage,
                                                         ref byte[] data)
            where T : ISensorCalibrate
        {
            bool flag = false;
            TgMouse mouse = sensor as TgMouse;

            if (mouse.HidDevice != null)
            {
                // The sensor id comes from the mouse's SensorParam rather than from a parameter,
                // unlike the lifted-setting calls.
                flag = mouse.HidDevice.GetSensorManualCalibration(mouse.SensorParam.Id, stage, ref data);
            }

            return flag;
        }

        public static bool SetSensorManualCalibration<T>(this T sensor, byte stage, byte[] data)
            where T : ISensorCalibrate
        {
            bool flag = false;
            TgMouse mouse = sensor as TgMouse;

            if (mouse.HidDevice != null)
            {
                flag = mouse.HidDevice.SetSensorManualCalibration(mouse.SensorParam.Id, stage, data);
            }

            return flag;
        }

        /// <summary>
        /// Overwrites the profile at caliId when it exists, otherwise appends; with Count 5 and
        /// caliId 5 the new entry lands at index 5, so the selection that follows points at it.
        /// </summary>
        public static bool AddSensorCalibrationParam<T>(this T sensor, int caliId,
                                                string name, byte distanceL, byte distanceH, byte[] data)
            where T : ISensorCalibrate
        {
            if (sensor.CalibrationParams.Count > caliId)
            {
                sensor.CalibrationParams[caliId].Name = name;
                sensor.CalibrationParams[caliId].Data = data;
                // distanceH maps to LiftedDistance and distanceL to LandingDistance, the same
                // pairing the constructor in the else branch receives.
                sensor.CalibrationParams[caliId].LiftedDistance = distanceH;
                sensor.CalibrationParams[caliId].LandingDistance = distanceL;
            }
            else
            {
                sensor.CalibrationParams.Add(new CalibrationParam(name, distanceL, distanceH, data, false));
            }
            sensor.SensorCalibritionSelectedId = caliId;

            // Profile 0 uses mode 0 and every other profile mode 1; the same rule appears in each
            // method below.
            byte mode = (caliId != 0) ? (byte)1 : (byte)0;
            TgMouse mouse = sensor as TgMouse;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, distanceL, distanceH, data);
            // The disk save runs whatever the device returned, so the file state can differ from
            // the device when the send fails.
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool SensorCalibrationParamSelcetChange<T>(this T sensor, int caliId)
            where T : ISensorCalibrate
        {
            sensor.SensorCalibritionSelectedId = caliId;

            byte mode = (caliId != 0) ? (byte)1 : (byte)0;
            // SelectedId is set before this lookup, so the profile fetched and sent is the newly
            // chosen one.
            CalibrationParam param = GetCurrentCalibrationParam(sensor);
            TgMouse mouse = sensor as TgMouse;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, param.LandingDistance, param.LiftedDistance, param.Data);
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool SensorCalibrationLandingDistanceChange<T>(this T sensor, byte landingDistance)
            where T : ISensorCalibrate
        {
            CalibrationParam param = GetCurrentCalibrationParam(sensor);
            // The profile object is changed in place, so the edit is already visible through
            // CalibrationParams before the device call.
            param.LandingDistance = landingDistance;

            byte mode = (sensor.SensorCalibritionSelectedId != 0) ? (byte)1 : (byte)0;
            TgMouse mouse = sensor as TgMouse;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, landingDistance, param.LiftedDistance, param.Data);
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool SensorCalibrationLiftedDistanceChange<T>(this T sensor, byte liftedDistance)
            where T : ISensorCalibrate
        {
            CalibrationParam param = GetCurrentCalibrationParam(sensor);
            // Only the lifted distance changes; the landing distance and data are re-sent from the
            // stored profile so the device gets a full setting.
            param.LiftedDistance = liftedDistance;

            byte mode = (sensor.SensorCalibritionSelectedId != 0) ? (byte)1 : (byte)0;
            TgMouse mouse = sensor as TgMouse;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, param.LandingDistance, liftedDistance, param.Data);
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool SensorCalibrationParamNameChange<T>(this T sensor, int caliId, string name)
            where T : ISensorCalibrate
        {
            TgMouse mouse = sensor as TgMouse;

            // Renaming also selects the profile and re-sends its settings to the device, even
            // though only the name changed.
            sensor.SensorCalibritionSelectedId = caliId;

            CalibrationParam param = GetCurrentCalibrationParam(sensor);
            param.Name = name;

            byte mode = (caliId != 0) ? (byte)1 : (byte)0;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, param.LandingDistance, param.LiftedDistance, param.Data);
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool SensorCalibrationParamDataChange<T>(this T sensor, int caliId, byte[] data)
            where T : ISensorCalibrate
        {
            TgMouse mouse = sensor as TgMouse;

            sensor.SensorCalibritionSelectedId = caliId;
            CalibrationParam param = GetCurrentCalibrationParam(sensor);
            // The new array is stored by reference, so later changes the caller makes to it also
            // change the profile.
            param.Data = data;

            byte mode = (caliId != 0) ? (byte)1 : (byte)0;

            bool flag = SetSensorLiftedSettingV2(sensor, mouse.SensorParam.Id, mode, param.LandingDistance, param.LiftedDistance, data);
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return flag;
        }

        public static bool DeleteSensorCalibrationParam<T>(this T sensor, int caliId)
            where T : ISensorCalibrate
        {
            // The selection is only pulled back when it would lie past the end; removing an
            // earlier profile leaves SelectedId pointing at a different profile.
            sensor.CalibrationParams.Remove(sensor.CalibrationParams[caliId]);
            // Example: with three profiles and profile 2 selected, deleting index 2 leaves Count
            // 2, so SelectedId becomes 1; deleting the only profile leaves Count 0 and Max keeps
            // the index at 0.
            if (sensor.SensorCalibritionSelectedId >= sensor.CalibrationParams.Count)
            {
                sensor.SensorCalibritionSelectedId = Math.Max(0, sensor.CalibrationParams.Count - 1);
            }

            // Returns true unconditionally; an out-of-range caliId throws at the indexer above
            // before anything is saved.
            SaveSensorCalibrationParameterToHarddisk(sensor);

            return true;
        }
    }

    public static class SensorCalibrateV2Interface
    {
        public static bool GetSensorStatus<T>(this T sensor, byte sensorId, out byte liftedStatus, out byte glassFlag)
           where T : ISensorCalibrateV2
        {
            bool flag = false;
            // Both outputs are zeroed first so they hold defined values when there is no HidDevice
            // and the method returns false.
            liftedStatus = 0;
            glassFlag = 0;
            TgMouse mouse = sensor as TgMouse;

            if (mouse.HidDevice != null)
            {
                flag = mouse.HidDevice.GetSensorStatus(sensorId, out liftedStatus, out glassFlag);
            }

            return flag;
        }
    }

    public class TravelLabelParam : NotificationBase
    {
        /// <summary>
        /// These position and bounds fields are plain fields and raise no change notification,
        /// unlike the properties below.
        /// </summary>
        public int PosX;
        public int PosY;
        public int Width;
        public int Height;
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        int _id;
        public int ID
        {
            get { return _id; }
            set
            {
                SetValue(ref _id, value, false, "ID");
            }
        }

        int _keyId;
        public int KeyId
        {
            get { return _keyId; }
            set
            {
                SetValue(ref _keyId, value, false, "KeyId");
            }
        }

        int _travel;
        public int Travel
        {
            get { return _travel; }
            set
            {
                SetValue(ref _travel, value, false, "Travel");
                // Travel is held in tenths of a millimetre, so a value of 15 shows as the
                // localized LIFT label followed by ": 1.5mm"; ShowTravel is rebuilt on every
                // assignment.
                ShowTravel = string.Format("{0} : {1:f1}mm", Language.GetText(LangKey.LIFT), (double)value / 10);
            }
        }

        string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                SetValue(ref _content, value, false, "Content");
            }
        }

        string _showTravel;
        public string ShowTravel
        {
            get { return _showTravel; }
            set
            {
                SetValue(ref _showTravel, value, false, "ShowTravel");
            }
        }
    }
}
