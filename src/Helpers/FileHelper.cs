/*
 * Supplies fixed relative paths plus two path helpers that turn failures into fallback values
 * instead of exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Shared.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Relative paths such as these resolve against the process's current directory.
        /// </summary>
        public static string PathToCrashReporter => "CrashReporter.exe";

        public static string GameLanguageSettingsFilePath => "../Data/Localization/language.lsx";
        public static string GetExeVersionString(string exePath)
        {
            try
            {
                string path = Path.GetFullPath(exePath);
                if (File.Exists(path))
                {
                    return FileVersionInfo.GetVersionInfo(path)?.ProductVersion ?? "1.0.0.1";
                }
            }
            catch (Exception e)
            {
                LogHelper.Write(eLogLevel.Error, "Failed to retrieve version: \"{0}\". Error: {1}", exePath, e.Message);
            }

            return "1.0.0.1";
        }

        /// <summary>
        /// Returns null instead of throwing when Path.GetFullPath rejects the input, for example a
        /// null or malformed path.
        /// </summary>
        public static string SafeGetFullPath(string file)
        {
            try
            {
                return Path.GetFullPath(file);
            }
            catch (Exception) { }

            return null;
        }
    }
}
