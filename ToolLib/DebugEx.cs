using System.Diagnostics;

namespace ToolLibrary
{
    /// <summary>
    /// Debug output. Trace's default listener passes the text to the attached debugger and to
    /// OutputDebugString, so it can be watched in release builds too.
    /// </summary>
    public static class DebugEx
    {
        public static void DebugString(string tag, string message)
        {
            Trace.WriteLine(message, tag);
        }

        public static void DebugString(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
