/*
 * Checks the interfaces' disk persistence of lift-off distances and calibration presets, and the
 * sensor DPI tables. Each setting is read back through a second, fresh Mouse, so only what reached
 * the disk counts. Every test gets its own temp folder, made in the constructor and removed with
 * its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelteTor;
using Xunit;

namespace OEMDriver.Tests
{
    /// <summary>
    /// The sensor settings a mouse keeps on disk (lift-off distance, calibration presets) and
    /// the register-to-DPI tables. The device classes that carry these interfaces hold WPF
    /// types, so a plain implementation of the interface stands in for the mouse.
    /// </summary>
    public class SensorTests : IDisposable
    {
        /// <summary>
        /// The GUID makes each test instance's folder unique, so tests never see each other's
        /// files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "oemdriver-" + Guid.NewGuid().ToString("N"));

        private class Mouse : ILifted, ISensorCalibrate
        {
            public string SensorParameterPath { get; set; }
            /// <summary>
            /// Fixed values: ParamLength 3 matches the three data bytes each calibration preset is
            /// checked to hold.
            /// </summary>
            public byte DistanceRange => 4;
            public LiftedDistanceParam DistanceParam { get; set; } = new LiftedDistanceParam();
            public int ParamLength => 3;
            public int SensorCalibritionSelectedId { get; set; }
            public List<CalibrationParam> CalibrationParams { get; set; } = new List<CalibrationParam>();
        }

        public SensorTests()
        {
            // Runs the DeviceBase load failure before any sensor method, as
            // TgTransportTests.FailDeviceBase describes.
            TgTransportTests.FailDeviceBase();
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The code joins the sensor folder and its files with '\'; on Linux "dir/.\name" lands
        /// in dir, where the folder listing finds it again.
        /// </summary>
        private Mouse NewMouse()
        {
            return new Mouse { SensorParameterPath = Path.Combine(_dir, ".") };
        }

        [Fact]
        public void LiftOffDistancesSurviveARestart()
        {
            Mouse mouse = NewMouse();
            // With no file in the folder yet, both distances come back as 1.
            mouse.GetSensorLiftedParameterFromHarddisk();
            Assert.Equal((1, 1), (mouse.DistanceParam.LandingDistance, mouse.DistanceParam.LiftedDistance));

            mouse.DistanceParam.LandingDistance = 3;
            mouse.DistanceParam.LiftedDistance = 2;
            mouse.SaveSensorLiftedParameterToHarddisk();
            // The second Mouse shares only the folder with the first, so reading 3 and 2 proves
            // the save wrote to disk.
            Mouse again = NewMouse();
            again.GetSensorLiftedParameterFromHarddisk();

            Assert.Equal((3, 2), (again.DistanceParam.LandingDistance, again.DistanceParam.LiftedDistance));
        }

        [Fact]
        public void CalibrationPresetsAreMadeOnceAndKeptInOrder()
        {
            Mouse mouse = NewMouse();
            // The first load of an empty folder creates the five presets in this order.
            mouse.GetSensorCalibrationParameterFromHarddisk();
            Assert.Equal(new[] { "Defalut", "Black", "White", "Gray", "Figure" }, mouse.CalibrationParams.Select(p => p.Name));

            mouse.SensorCalibritionSelectedId = 2;
            // Deletes "Black" at index 1 while index 2 is selected. After the reload, White has
            // moved to index 1, the selected index is still 2, and the folder holds one file per
            // remaining preset, four in all, so the deleted preset's file is gone and no preset
            // was remade.
            mouse.DeleteSensorCalibrationParam(1);
            Mouse again = NewMouse();
            again.GetSensorCalibrationParameterFromHarddisk();

            Assert.Equal(new[] { "Defalut", "White", "Gray", "Figure" }, again.CalibrationParams.Select(p => p.Name));
            Assert.Equal(new byte[] { 0x2E, 0x0C, 0x30 }, again.CalibrationParams[1].Data);
            Assert.Equal(2, again.SensorCalibritionSelectedId);
            Assert.Equal(4, Directory.GetFiles(_dir, "*." + SensorInterface.FILE_EXT).Length);

            again.SensorCalibritionSelectedId = 3;
            // Deletes the selected last preset, index 3 ("Figure"). The current preset then
            // becomes "Gray" at index 2.
            again.DeleteSensorCalibrationParam(3);
            Assert.Equal("Gray", again.GetCurrentCalibrationParam().Name);
        }

        [Theory]
        [InlineData(SensorIndex.Sensor_3311, 10000, 8, 350, 200)]
        [InlineData(SensorIndex.Sensor_3311, 12000, 0x1176, 10100, 220)]
        [InlineData(SensorIndex.Sensor_3311, 25000, 0x11EB, 20000, 300)]
        [InlineData(SensorIndex.Sensor_3104, 0, 211, 8000, 79)]
        [InlineData(SensorIndex.Sensor_3395, 0, 0x4400, 12850, 768)]
        [InlineData((SensorIndex)7, 0, 0, 0, 0)]
        public void SensorTableMapsRegisterToDpi(SensorIndex sensor, int maxDpi, int register, int dpi, int count)
        {
            // The table maps register value to DPI. For Sensor_3311 its size depends on maxDpi:
            // 200, 220 and 300 entries for 10000, 12000 and 25000. The other sensors are called
            // with 0.
            Dictionary<int, int> table = SensorDPIStage.GetSensorDPIStage(sensor, maxDpi);

            // A register missing from the table leaves value at 0. That is why the unknown sensor
            // 7, whose table is empty, expects DPI 0 and count 0.
            table.TryGetValue(register, out int value);
            Assert.Equal((dpi, count), (value, table.Count));
        }
    }
}
