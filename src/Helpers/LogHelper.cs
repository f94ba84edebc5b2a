/*
 * Appends timestamped, level-tagged lines to a single run log in the launcher's Logs folder, with
 * one lock serialising the file access. Each write formats the line and then, under the lock,
 * deletes the log if it has grown past 4,000,000 bytes. It then makes sure the file and its folder
 * exist and appends the line. File-system failures along that path are swallowed. The static
 * constructor runs the same size check once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Shared.Helpers
{
    public static class LogHelper
    {
        private static readonly object s_WriteLock = new object();

        /// <summary>
        /// Reading FolderHelper.LogsFolder here runs FolderHelper's static constructor first, so
        /// its folder migration happens before the log path is built.
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(FolderHelper.LogsFolder, "runlog.txt");

        /// <summary>
        /// A level missing from this map makes the lookup in SafeWriteToFile throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<eLogLevel, string> s_LogLevelString = new Dictionary<eLogLevel, string>
        {
            { eLogLevel.Verbose, "0" },
            { eLogLevel.Info, "1" },
            { eLogLevel.Error, "3" },
            { eLogLevel.CommunityAPIError, "4" },
        };

        static LogHelper()
        {
            lock (s_WriteLock)
            {
                // A null result skips the startup size check.
                var file = FileHelper.SafeGetFullPath(LogFilePath);

                if (file == null)
                    return;

                EnsureLogSize(file);
            }
        }

        /// <summary>
        /// Logging API.
        /// </summary>
        /// <param name="level">Message importance level.</param>
        /// <param name="message">Message format string.</param>
        /// <param name="args">Message format arguments.</param>
        public static void Write(eLogLevel level, string message, params object[] args)
        {
            SafeWriteToFile(LogFilePath, level, message, args);
        }

        private static void SafeWriteToFile(string file, eLogLevel level, string message, params object[] args)
        {
            file = FileHelper.SafeGetFullPath(file);

            if (file == null)
                return;

            var logMessage = string.Format(message, args);
            // The hh specifier gives a 12-hour clock with no AM/PM marker, so 15:04:09 is written
            // as 03:04:09.
            var timedMessage = string.Format("{0:d/M/yy hh:mm:ss} {1} {2}", DateTime.Now.ToLocalTime(), s_LogLevelString[level], logMessage);

            lock (s_WriteLock)
            {
                // The size check and the append share the lock, so one thread can't delete the
                // file between another thread's existence check and its write.
                EnsureLogSize(file);
                if (SafeEnsureExists(file))
                {
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(file, true))
                        {
                            sw.WriteLine(timedMessage);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        private static void EnsureLogSize(string file)
        {
            try
            {
                if (!File.Exists(file))
                    return;

                var fileInfo = new FileInfo(file);
                // 1000 * 4000 is 4,000,000 bytes. Past that, the whole log is deleted rather than
                // trimmed, and history starts over with this line.
                if (fileInfo.Length > 1000 * 4000)
                {
                    File.Delete(file);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true as soon as the file exists. Otherwise it tries to create the parent folder
        /// and then an empty file. Each step has its own try, so a failed existence check still
        /// leads to a creation attempt.
        /// </summary>
        private static bool SafeEnsureExists(string file)
        {
            try
            {
                if (File.Exists(file))
                    return true;
            }
            catch (Exception)
            { }

            try
            {
                var parent = Path.GetDirectoryName(file);
                if (!Directory.Exists(parent) && Directory.CreateDirectory(parent) == null)
                    return false;
            }
            catch (Exception)
            { }

            try
            {
                // The new stream is disposed at once, so the StreamWriter can open the file
                // afterwards.
                using (var fs = File.Create(file))
                {
                    return fs != null;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol,
        /// and it breaks only when a debugger is attached.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugBreak()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }
    }
}
