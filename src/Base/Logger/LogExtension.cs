/*
 * Appends one UTF-8 entry per call to App_Data/logs/tm.log under the application's base directory.
 * LogError and LogInfo only choose the level and whether an exception is passed, and both funnel
 * into Write. Write builds the whole entry in memory first, then creates the folder and appends
 * under a process-wide lock. Any failure along the way is swallowed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Syncfusion.Server.Base.Logger
{
    /// <summary>
    /// Writes error and information lines to App_Data/logs/tm.log under the application folder.
    /// </summary>
    public static class LogExtension
    {
        /// <summary>
        /// Shared by all callers so that appends from different threads in this process never
        /// interleave within one entry.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Logs an error with the exception's full text. Never throws.
        /// </summary>
        public static void LogError(string context, string message, Exception exception, MethodBase methodBase, string details = "")
        {
            Write("ERROR", context, message, methodBase, details, exception);
        }

        /// <summary>
        /// Logs an information line. Never throws.
        /// </summary>
        public static void LogInfo(string context, string message, MethodBase methodBase, string details = "")
        {
            Write("INFO", context, message, methodBase, details, null);
        }

        private static void Write(string level, string context, string message, MethodBase methodBase, string details, Exception exception)
        {
            try
            {
                var line = new StringBuilder();
                // Entry shape: UTC timestamp with milliseconds in invariant culture, then [LEVEL],
                // then DeclaringType.FullName.Method when a method is given, then (context) when
                // not blank, then the message, then " | details" when not blank.
                line.Append(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(" UTC [").Append(level).Append("] ");
                if (methodBase != null)
                {
                    line.Append(methodBase.DeclaringType != null ? methodBase.DeclaringType.FullName + "." : string.Empty).Append(methodBase.Name).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(context))
                {
                    line.Append("(").Append(context).Append(") ");
                }
                line.Append(message);
                if (!string.IsNullOrWhiteSpace(details))
                {
                    line.Append(" | ").Append(details);
                }
                if (exception != null)
                {
                    // The exception's ToString text, which includes inner exceptions and the stack
                    // trace, goes on the following lines, so one ERROR entry can span many lines.
                    line.Append(Environment.NewLine).Append(exception);
                }
                line.Append(Environment.NewLine);

                var logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "logs", "tm.log");
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    // No byte-order mark is written, so repeated appends keep the file as plain
                    // UTF-8 text.
                    File.AppendAllText(logFilePath, line.ToString(), new UTF8Encoding(false));
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
