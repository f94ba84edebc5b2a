/*
 * Reads the launcher's preferences and config, works out the game version from them and prints
 * both, then runs mods detection against a manifest address and writes the modded-files report.
 * Exit codes: 2 when the argument count is wrong, 1 when the report can't be written, 0 on
 * success.
 */
using System;
using Shared.DataModel.Settings;
using Shared.Helpers;

namespace LauncherStart
{
    /// <summary>
    /// Starts the way the launcher does, from a game folder's Launcher subfolder: settings, config,
    /// game version, then mods detection and the modded-files report.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // All three arguments are positional: manifest address, platform name, then report
            // path.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: LauncherStart <manifest address> <platform> <report path>");
                return 2;
            }

            // Preferences are loaded before GetGameVersion is called, because the version lookup
            // takes the loaded preferences.
            var preferences = new Preferences();
            preferences.Load();
            var config = LauncherConfig.LoadConfig();
            var version = VersionHelpers.GetGameVersion(preferences);
            Console.WriteLine($"Game {config.Game}, version {version}, rendering {preferences.GetGraphicsBackend()}");

            // The manifest address is a static field, so it must be set before the detecter is
            // built and asked anything.
            ModsDetecter.s_ManifestUrl = args[0];
            var detecter = new ModsDetecter(version, args[1], preferences.UseTestEnv);
            Console.WriteLine($"Mods detected: {detecter.AreModsDetected()}");

            // SaveModdedFiles returns false rather than throwing when the report can't be written,
            // so its result is checked here.
            if (!detecter.SaveModdedFiles(args[2]))
            {
                Console.Error.WriteLine($"Unable to write the report to {args[2]}");
                return 1;
            }

            Console.WriteLine($"Modded files report: {args[2]}");
            return 0;
        }
    }
}
