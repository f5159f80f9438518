/*
 * Exercises IniOperator against a config.ini in a per-test temp folder. Each check reopens the
 * file through a fresh IniOperator or reads its raw lines and bytes. It also checks how XmlHelper
 * treats missing, null, broken and stream input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BelteTor;
using ToolLibrary;
using Xunit;

namespace OEMDriver.Tests
{
    /// <summary>
    /// The program's config.ini (IniOperator, with the sections and keys Global and the device
    /// classes use) and the XML files of XmlHelper. The profile XML (ProfileBase) holds WPF
    /// types and can't load under Mono; the calibration presets and the lighting path lists can.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "oemdriver-" + Guid.NewGuid().ToString("N"));
        private readonly string _path;

        public SettingsTests()
        {
            Directory.CreateDirectory(_dir);
            // The constructor only names config.ini and does not create it, so tests start with no
            // settings file unless they write one.
            _path = Path.Combine(_dir, "config.ini");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ProgramSettingsSurviveARestart()
        {
            IniOperator ini = new IniOperator(_path);
            // A missing file yields the caller's default.
            Assert.Equal("1", ini.GetValue("System", "FirstRun", "1"));

            ini.SetValue("System", "FirstRun", "0");
            ini.SetValue("System", "WhileClosing", "Exit");

            // The second instance reads "0" and "Exit" rather than its defaults, so SetValue wrote
            // each value to disk at once.
            IniOperator again = new IniOperator(_path);
            Assert.Equal(("0", "Exit"), (again.GetValue("System", "FirstRun", "1"), again.GetValue("System", "WhileClosing", "Minimised")));
        }

        [Fact]
        public void ValueIsReadFromItsOwnSectionOnly()
        {
            // Section and key names match regardless of case and surrounding spaces, and the value
            // is trimmed ("EN"). ID belongs to [Profile], so it is not found under System.
            // "Device=" gives an empty string, not the default, and a missing section gives the
            // default.
            File.WriteAllLines(_path, new[] { "[Profile]", "ID=2", "[ system ]", " language = EN ", "Device=" });
            IniOperator ini = new IniOperator(_path);

            Assert.Equal("EN", ini.GetValue("System", "Language", "CN"));
            Assert.Equal("x", ini.GetValue("System", "ID", "x"));
            Assert.Equal("", ini.GetValue("System", "Device", "d"));
            Assert.Equal("0", ini.GetValue("DPI", "EnableXY", "0"));
        }

        [Fact]
        public void WriteKeepsTheOtherLinesAndTheEncoding()
        {
            // UTF-16 with a non-ASCII comment line, to check that a rewrite keeps both the
            // encoding and lines it does not touch.
            File.WriteAllLines(_path, new[] { "; 设置", "[System]", "Language=CN", "", "[Profile]", "ID=0" }, Encoding.Unicode);
            IniOperator ini = new IniOperator(_path);

            // The existing line is replaced and takes the caller's key spelling while the header
            // keeps "[System]". A new key goes after the section's last key, ahead of the blank
            // line. A new section is appended at the end of the file.
            ini.SetValue("system", "language", "EN");
            ini.SetValue("System", "FirstRun", "0");
            ini.SetValue("DPI", "EnableXY", "1");

            Assert.Equal(new[] { "; 设置", "[System]", "language=EN", "FirstRun=0", "", "[Profile]", "ID=0", "[DPI]", "EnableXY=1" },
                File.ReadAllLines(_path, Encoding.Unicode));
            // The first two bytes, FF FE, are the UTF-16 little-endian byte-order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new List<byte>(File.ReadAllBytes(_path)).GetRange(0, 2));
        }

        [Fact]
        public void UnwritableFileGivesDefaultsWithoutAnError()
        {
            // The "missing" folder does not exist, so the write cannot succeed. SetValue does not
            // throw, and the read still gives the default.
            IniOperator ini = new IniOperator(Path.Combine(_dir, "missing", "config.ini"));

            ini.SetValue("System", "FirstRun", "0");

            Assert.Equal("1", ini.GetValue("System", "FirstRun", "1"));
        }

        [Fact]
        public void XmlFileErrorsAreNullForMissingAndThrownForBroken()
        {
            Assert.Null(XmlHelper.DecodeXml<CalibrationParam>(_path));
            Assert.Null(XmlHelper.DecodeXmlFromResource<CalibrationParam>(null));

            File.WriteAllText(_path, "<CalibrationParam><Name>");
            // XmlSerializer reports malformed XML as an InvalidOperationException wrapping the
            // parse error.
            Assert.Throws<InvalidOperationException>(() => XmlHelper.DecodeXml<CalibrationParam>(_path));
        }

        [Fact]
        public void LightingPathListIsReadFromAStreamThatIsThenClosed()
        {
            MemoryStream stream = new MemoryStream();
            List<SavePathParam> paths = new List<SavePathParam> { new SavePathParam(1, 2, 3, "0,1,2") };
            new System.Xml.Serialization.XmlSerializer(paths.GetType()).Serialize(stream, paths);
            // Rewinds the stream so the decoder reads from the start rather than from the end left
            // by Serialize.
            stream.Position = 0;

            List<SavePathParam> read = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(stream);

            Assert.Equal((1, 2, 3, "0,1,2"), (read[0].PathType, read[0].SaveIndex, read[0].KeyIdIndex, read[0].PathData));
            // CanRead false shows the decoder closed the stream after reading.
            Assert.False(stream.CanRead);
        }
    }
}
