using System;
using System.Diagnostics;

namespace ElleLix.Diagnostics
{
    /// <summary>
    /// Writes the library's diagnostic messages to System.Diagnostics.Trace, so a host sees them
    /// through whatever trace listeners it has configured.
    /// </summary>
    public static class Logger
    {
        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }

        public static void LogWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void LogTrace(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
