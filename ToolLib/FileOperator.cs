using System;
using System.Collections.Generic;
using System.IO;

namespace ToolLibrary
{
    public static class FileOperator
    {
        /// <summary>
        /// Lists the files of dir whose extension is ext (given with or without the dot), sorted
        /// by name. An absent directory gives an empty list.
        /// </summary>
        /// <param name="isFullPath">Whether each entry holds the full path or the file name only.</param>
        /// <param name="isWithExtension">Whether each entry keeps the extension.</param>
        /// <param name="isRecursive">Whether subdirectories are searched too.</param>
        public static void FindFiles(out List<string> files, string dir, string ext, bool isFullPath, bool isWithExtension, bool isRecursive = false)
        {
            files = new List<string>();
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            string extension = "." + ext.TrimStart('.');
            SearchOption option = isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] paths = Directory.GetFiles(dir, "*" + extension, option);
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
            foreach (string path in paths)
            {
                // The search pattern also matches longer extensions ("*.mac" finds "a.macro").
                if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string name = isWithExtension ? path : Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                files.Add(isFullPath ? name : Path.GetFileName(name));
            }
        }

        /// <summary>
        /// The file name without directory and extension, e.g. "01" for "C:\Macro\01.macro".
        /// </summary>
        public static string GetFileBaseName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
    }
}
