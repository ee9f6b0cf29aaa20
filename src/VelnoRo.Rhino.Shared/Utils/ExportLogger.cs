/*
 * Appends timestamped, level-tagged entries to one log file whose default location is built lazily
 * under the local application data folder. Every public method funnels into Write, which
 * serialises appends through a single lock and, on the first write of the process, renames an
 * oversized log to a ".old" file before appending. The helpers format multi-line blocks for
 * exceptions and for the start and end of an export session. Failures inside Write and the
 * rollover are swallowed, so a logging problem never reaches the caller.
 */
using System;
using System.IO;
using System.Text;

namespace VelnoRo.Rhino.Utils
{
    /// <summary>
    /// Logs export operations for debugging. Writes to %LOCALAPPDATA%/VelnoRo/export.log
    /// </summary>
    public static class ExportLogger
    {
        /// <summary>
        /// Null until LogPath is first read or assigned; the getter then fills in the default path.
        /// </summary>
        private static string _logPath;
        private static bool _initialised;

        public static string LogPath
        {
            get
            {
                if (_logPath == null)
                {
                    var appData = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "VelnoRo"
                    );
                    // Creating the folder here lets the first append succeed on a fresh profile; a
                    // path assigned through the setter skips this, so if its folder does not exist
                    // every write fails and is silently dropped.
                    Directory.CreateDirectory(appData);
                    _logPath = Path.Combine(appData, "export.log");
                }
                return _logPath;
            }
            // Assigning null makes the next read rebuild the default path.
            set { _logPath = value; }
        }

        /// <summary>
        /// Maximum size before the log is rotated, in bytes. The rollover check
        /// runs once per process, before the first write.
        /// </summary>
        private const long MaxLogSizeBytes = 5 * 1024 * 1024; // 5 MB

        /// <summary>
        /// Guards both the one-time rollover and each append, so entries written by threads in this
        /// process do not interleave within the file.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Log an info message.
        /// </summary>
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        /// <summary>
        /// Log a warning message.
        /// </summary>
        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        /// <summary>
        /// Log an error message.
        /// </summary>
        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Log an error with exception details.
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            // Only the first level of InnerException is recorded; deeper causes are not included
            // in the message.
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine($"  Exception: {ex.GetType().Name}: {ex.Message}");
            sb.AppendLine($"  Stack: {ex.StackTrace}");
            if (ex.InnerException != null)
            {
                sb.AppendLine($"  Inner: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
            }
            Write("ERROR", sb.ToString());
        }

        /// <summary>
        /// Log export start with project info.
        /// </summary>
        public static void LogExportStart(string projectName, string viewName)
        {
            var sb = new StringBuilder();
            sb.AppendLine("════════════════════════════════════════════════════════");
            sb.AppendLine("EXPORT SESSION STARTED");
            sb.AppendLine($"  Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"  Project: {projectName}");
            sb.AppendLine($"  View: {viewName}");
            sb.AppendLine($"  Plugin: Allenor Rhino Exporter v{AllenorPlugin.Version}");
            sb.AppendLine($"  Runtime: {Environment.Version}");
            sb.AppendLine($"  OS: {Environment.OSVersion}");
            sb.AppendLine($"  Machine: {Environment.MachineName}");
            sb.AppendLine("════════════════════════════════════════════════════════");
            Write("INFO", sb.ToString());
        }

        /// <summary>
        /// Log export completion.
        /// </summary>
        public static void LogExportEnd(bool success, long fileSizeBytes = 0, int triangles = 0, int materials = 0, int lights = 0, string error = null)
        {
            var sb = new StringBuilder();
            if (success)
            {
                sb.AppendLine("EXPORT COMPLETED SUCCESSFULLY");
                // N0 adds thousands separators, so 1234567 bytes appears as "1,234,567" under an
                // English culture; lights are listed only when the count is positive.
                sb.AppendLine($"  File size: {fileSizeBytes:N0} bytes");
                sb.AppendLine($"  Triangles: {triangles:N0}");
                sb.AppendLine($"  Materials: {materials}");
                if (lights > 0)
                    sb.AppendLine($"  Lights: {lights}");
            }
            else
            {
                sb.AppendLine("EXPORT FAILED");
                sb.AppendLine($"  Error: {error ?? "Unknown"}");
            }
            sb.AppendLine("────────────────────────────────────────────────────────");
            // Failed sessions are tagged ERROR, and the closing separator is part of the same
            // entry as the result.
            Write(success ? "INFO" : "ERROR", sb.ToString());
        }

        /// <summary>
        /// Get the log file path for user reference.
        /// </summary>
        public static string GetLogFilePath()
        {
            return LogPath;
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    if (!_initialised)
                    {
                        // The flag is set before the rollover runs, so a rollover that throws or
                        // finds a small file is not retried; a log that passes the limit during
                        // this process keeps growing until a later process starts.
                        _initialised = true;
                        RollOverIfNeeded();
                    }
                    // Millisecond precision separates entries written within the same second; in
                    // multi-line messages only the first line carries the prefix.
                    var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    var line = $"[{timestamp}] [{level}] {message}";
                    File.AppendAllText(LogPath, line + Environment.NewLine);
                }
            }
            catch
            {
                // Never throw from logger
            }
        }

        private static void RollOverIfNeeded()
        {
            try
            {
                if (!File.Exists(LogPath)) return;
                var info = new FileInfo(LogPath);
                // A file of exactly 5 MB (5,242,880 bytes) stays in place; only a strictly larger
                // file is moved.
                if (info.Length <= MaxLogSizeBytes) return;

                var archived = LogPath + ".old";
                // File.Move fails when the destination exists, so the previous archive is deleted
                // first, leaving at most one archived generation.
                if (File.Exists(archived)) File.Delete(archived);
                File.Move(LogPath, archived);
            }
            catch
            {
                // Never throw from logger
            }
        }
    }
}
