/*
 * Works out a game version string, either from the configured executable or from the executable
 * module recorded in a crash dump. Both methods load the default launcher config to learn which
 * game is set up. GetGameVersion picks the executable path by game and, for GAME_DOS2, by
 * preferred edition. GetDumpVersion finds the executable module in the dump by a name pattern and,
 * for GAME_BG3, rewrites its file version into a padded form. Failures inside the try blocks are
 * logged and turned into fixed fallback values.
 */
using DbgHelper;
using Shared.DataModel.Settings;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Shared.Helpers
{
    public class VersionHelpers
    {
        /// <summary>
        /// A custom delegate is needed because the padding lambda takes a ref parameter, which
        /// Action and Func can't express, so it can change an array element in place.
        /// </summary>
        private delegate void PadAction(ref string str, int count);

        public static string GetGameVersion(Preferences prefs)
        {
            LauncherConfig launcherConfig = LauncherConfig.LoadConfig(LauncherConfig.DEFAULT_CONFIG);

            // Only dos2 has several editions; any other game uses its single path.
            try
            {
                if (launcherConfig.Game != LauncherConfig.GAME_DOS2)
                {
                    // Uses the first entry of Paths, whatever its key. First throws on an empty
                    // collection, and the catch then returns the fallback version.
                    var path = launcherConfig.Paths.First();
                    return FileHelper.GetExeVersionString(path.Value);
                }

                switch (prefs.DefaultEdition)
                {
                    case eEdition.Definitive:
                        return FileHelper.GetExeVersionString(launcherConfig.Paths[LauncherConfig.EDITION_DEFINITIVE]);
                    case eEdition.Classic:
                        return FileHelper.GetExeVersionString(launcherConfig.Paths[LauncherConfig.EDITION_CLASSIC]);
                    // Any other edition value uses the definitive edition's path.
                    default:
                        return FileHelper.GetExeVersionString(launcherConfig.Paths[LauncherConfig.EDITION_DEFINITIVE]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to get the version of the exe: {0}", ex.ToString());
                return "1.0.0.1";
            }
        }

        public static string GetDumpVersion(string dumpPath)
        {
            var launcherConfig = LauncherConfig.LoadConfig(LauncherConfig.DEFAULT_CONFIG);

            try
            {
                // The pattern is unanchored, so it matches any module file name containing bg3
                // that is later followed by .exe, including a full path.
                string exePattern = "bg3.*\\.exe";
                if (launcherConfig.Game != LauncherConfig.GAME_BG3)
                {
                    exePattern = "EoCApp.*\\.exe";
                }

                // Match the game's executable module by its file name
                Regex exeRegex = new Regex(exePattern, RegexOptions.Compiled);

                // Find the game's executable module in the selected dump
                MiniDumpFile dump = MiniDumpFile.OpenExisting(dumpPath);
                if (dump != null)
                {
                    MiniDumpModule exeModule = dump.ReadModuleList().FirstOrDefault(e => exeRegex.IsMatch(e.FileName));
                    if (exeModule != null)
                    {
                        switch (launcherConfig.Game)
                        {
                            case LauncherConfig.GAME_BG3:
                                Regex regex = new Regex(@"4\.([0-9]+)\.([0-9]+)\.([0-9]+)", RegexOptions.Compiled);
                                Match match = regex.Match(exeModule.FileVersion);
                                string[] arr = new string[] {
                                    match.Groups[1].Value,
                                    match.Groups[2].Value,
                                    match.Groups[3].Value
                                };

                                PadAction toLen = (ref string str, int count) =>
                                {
                                    while (str.Length < count)
                                    {
                                        str = "0" + str;
                                    }
                                };

                                // Pad out numbers to keep ordering
                                toLen(ref arr[0], 2);
                                toLen(ref arr[1], 2);
                                toLen(ref arr[2], 3);

                                return "4.1.1." + arr[0] + arr[1] + arr[2];
                            case LauncherConfig.GAME_DOS:
                            case LauncherConfig.GAME_DOS2:
                            default:
                                // Other games report the module's file version unchanged.
                                return exeModule.FileVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to get the version from the dump: {0}", ex.ToString());
                return String.Empty;
            }

            // Reached when the dump yields null or no module matches the pattern.
            return String.Empty;
        }
    }
}
