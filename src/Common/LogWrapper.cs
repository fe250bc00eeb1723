/*
 * Sends every log call through Write, which formats a single line and hands it to Trace, so output
 * goes to whatever trace listeners are configured. Overloads that take an exception append its
 * full ToString on a new line.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace ObvoTor.Common
{
    /// <summary>
    /// Writes each message as one trace line with a timestamp and its ErrorLevel.
    /// </summary>
    public static class LogWrapper
    {
        public static void Debug(string message)
        {
            Write(ErrorLevel.Debug, message);
        }

        public static void Info(string message)
        {
            Write(ErrorLevel.Info, message);
        }

        public static void Warn(string message)
        {
            Write(ErrorLevel.Warn, message);
        }

        public static void Warn(string message, Exception ex)
        {
            Write(ErrorLevel.Warn, message + Environment.NewLine + ex);
        }

        public static void Error(string message)
        {
            Write(ErrorLevel.Error, message);
        }

        public static void Error(Exception ex)
        {
            Write(ErrorLevel.Error, ex.ToString());
        }

        public static void Error(string message, Exception ex)
        {
            Write(ErrorLevel.Error, message + Environment.NewLine + ex);
        }

        private static void Write(ErrorLevel level, string message)
        {
            // Invariant culture keeps the timestamp layout fixed: local date and time to the
            // millisecond, then the level in brackets by its enum name, as in "[Warn]", then the
            // message text.
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}",
                                          DateTime.Now, level, message));
        }
    }
}
