/*
 * Writes log lines to the file named by FILE, one line per call, each stamped to the millisecond
 * and tagged with its level. Each level has a plain overload and a format overload. The format
 * overload passes the text through unchanged when no arguments are given, so braces in that text
 * are not interpreted. Open creates the folder and the file and then logs a start line; Close only
 * logs an end line, since no file handle is held between writes. While FILE is null or empty,
 * every write is silently skipped.
 */
using System;
using System.IO;
using System.Text;

namespace Logging
{
    /// <summary>
    /// The program's log: timestamped lines with their level appended to FILE.
    /// </summary>
    public static class Log
    {
        private static readonly object m_Lock = new object();

        /// <summary>
        /// Path of the log file; App sets it before Open.
        /// </summary>
        public static string FILE { get; set; }

        public static void Open()
        {
            lock (m_Lock)
            {
                var dir = Path.GetDirectoryName(FILE);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // Appending an empty string creates a missing file without changing existing
                // content. Unlike in Write, errors here propagate to the caller.
                File.AppendAllText(FILE, "", new UTF8Encoding(false));
            }
            Info("ログ開始");
        }

        public static void Close()
        {
            Info("ログ終了");
        }

        public static void Debug(string text) { Write("DEBUG", text); }
        public static void Debug(string format, params object[] args) { Write("DEBUG", Format(format, args)); }
        public static void Info(string text) { Write("INFO", text); }
        public static void Info(string format, params object[] args) { Write("INFO", Format(format, args)); }
        public static void Warn(string text) { Write("WARN", text); }
        public static void Warn(string format, params object[] args) { Write("WARN", Format(format, args)); }
        public static void Error(string text) { Write("ERROR", text); }
        public static void Error(string format, params object[] args) { Write("ERROR", Format(format, args)); }
        public static void Fail(string text) { Write("FAIL", text); }
        public static void Fail(string format, params object[] args) { Write("FAIL", Format(format, args)); }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(format, args);
        }

        private static void Write(string level, string text)
        {
            if (string.IsNullOrEmpty(FILE)) return;
            // The line is built outside the lock, so its timestamp is taken at the call rather
            // than when the lock is won. Lines from several threads can therefore land slightly
            // out of time order.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine);
            lock (m_Lock)
            {
                try
                {
                    // The folder is created again on every write, so a log folder removed while
                    // the program runs is restored by the next line.
                    var dir = Path.GetDirectoryName(FILE);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.AppendAllText(FILE, line, new UTF8Encoding(false));
                }
                catch (IOException)
                {
                    // a log line that can't be written is dropped
                }
            }
        }
    }
}
