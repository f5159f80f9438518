using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ToolLibrary
{
    /// <summary>
    /// Reads and writes one Windows-style ini file ([Section] and Key=Value lines). Section and
    /// key names compare without case, as the Windows profile functions do. The file is read on
    /// every call and rewritten on every write, so several operators on the same file agree.
    /// </summary>
    public class IniOperator
    {
        private static readonly object s_lock = new object();
        private readonly string _path;

        public IniOperator(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns the trimmed value of key in section, or defaultValue when the file, the
        /// section or the key is missing.
        /// </summary>
        public string GetValue(string section, string key, string defaultValue)
        {
            lock (s_lock)
            {
                List<string> lines = ReadLines(out Encoding encoding);
                int index = FindKey(lines, section, key, out int sectionEnd);
                if (index < 0)
                {
                    return defaultValue;
                }
                string line = lines[index];
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Writes key=value into section, adding the section at the end of the file and the key
        /// at the end of its section when they are missing. The file is created if needed.
        /// </summary>
        public void SetValue(string section, string key, string value)
        {
            lock (s_lock)
            {
                List<string> lines = ReadLines(out Encoding encoding);
                int index = FindKey(lines, section, key, out int sectionEnd);
                string entry = key + "=" + value;
                if (index >= 0)
                {
                    lines[index] = entry;
                }
                else if (sectionEnd >= 0)
                {
                    lines.Insert(sectionEnd, entry);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                try
                {
                    File.WriteAllLines(_path, lines, encoding);
                }
                catch (IOException)
                {
                    // Like WritePrivateProfileString, a file that can't be written is not an error
                    // for the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private List<string> ReadLines(out Encoding encoding)
        {
            encoding = Encoding.Default;
            List<string> lines = new List<string>();
            try
            {
                if (!File.Exists(_path))
                {
                    return lines;
                }
                using (StreamReader reader = new StreamReader(_path, Encoding.Default, true))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                    encoding = reader.CurrentEncoding;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return lines;
        }

        /// <summary>
        /// Returns the line index of key inside section, or -1. sectionEnd is the index after the
        /// section's last key line (where a new key goes), or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                    {
                        return -1;
                    }
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                sectionEnd = i + 1;
                int equal = line.IndexOf('=');
                if (equal > 0 && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
