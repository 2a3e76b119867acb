using System;
using System.IO;
using Oblatix.ManicTime.Shared.ConsoleWriting;

namespace Oblatix.ManicTime.Shared.Logging
{
    /// <summary>
    /// The application's log: every line goes to the console writer, and, once a log file is set
    /// (when the settings are complete), to that file as well.
    /// </summary>
    public static class ApplicationLog
    {
        private static readonly object SyncRoot = new object();

        public static string LogFilePath { get; private set; }

        /// <summary>A log file that can't be written is reported, and the log goes on without it.</summary>
        public static void SetLogFile(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                WriteError($"The log file {path} can't be written: {ex.Message}");
                return;
            }
            lock (SyncRoot)
                LogFilePath = path;
        }

        public static void WriteInfo(string message) => Write("INFO", message, ConsoleWriterEntryType.Info);

        public static void WriteWarning(string message) => Write("WARN", message, ConsoleWriterEntryType.Warning);

        public static void WriteError(string message) => Write("ERROR", message, ConsoleWriterEntryType.Error);

        public static void WriteError(Exception exception) => Write("ERROR", exception?.ToString(), ConsoleWriterEntryType.Error);

        private static void Write(string level, string message, ConsoleWriterEntryType entryType)
        {
            ConsoleWriter.Write(message, entryType);
            lock (SyncRoot)
            {
                if (LogFilePath == null)
                    return;
                try
                {
                    File.AppendAllText(LogFilePath, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {level} {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                    // A log line that can't be written is dropped; the console writer has it.
                }
            }
        }
    }
}
