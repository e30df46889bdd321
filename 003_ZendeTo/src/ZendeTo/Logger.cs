using System;

namespace ZendeTo
{
    /// <summary>
    /// The app's trace: every line goes to the debug output, and from MinimumLevel up to the error output.
    /// </summary>
    public static class Logger
    {
        /// <summary>The level the backend asks for in GetAppInitView (LogLevel).</summary>
        public static LogLevel ServerLoggingLevel = LogLevel.None;

        public static LogLevel MinimumLevel = LogLevel.Warning;

        public static void Log(LogLevel level, string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + message;
            System.Diagnostics.Debug.WriteLine(line);
            if (level >= MinimumLevel && level != LogLevel.None)
                Console.Error.WriteLine(line);
        }
    }
}
