/*
 * Works out the launcher, profile and install folders once in the static constructor, and offers
 * small actions that open or clean parts of the game's profile folder. The constructor first tries
 * to move launcher data from an older company folder name (no space) to the current one. It then
 * derives the launcher subfolders and creates only Cache. BinFolder and DataFolder are relative
 * paths, so they resolve against the working directory each time they are used. Every open action
 * goes through OpenInExplorer, which does nothing for a path that does not exist.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Shared.Helpers
{
    public static class FolderHelper
    {
        /// <summary>
        /// These fields are set only in the static constructor, which runs on first use of any
        /// member of the class, along with the migration and the creation of the Cache folder.
        /// </summary>
        public static readonly string CefCacheFolder;
        public static readonly string SettingsFolder;
        public static readonly string LogsFolder;
        public static readonly string BinFolder;
        public static readonly string CacheFolder;
        public static readonly string DataFolder;
        public static readonly string GameFolder;

        static FolderHelper()
        {
            // SpecialFolderOption.Create makes the call create the local application data folder
            // if it is missing, so every path combined below has an existing root.
            var localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var oldLauncherFolder = Path.Combine(localAppDataFolder, "SelnotraStudios", "Launcher");

            var launcherFolder = Path.Combine(localAppDataFolder, "Selnotra Studios", "Launcher");

            try 
            {
                // Migration runs only while the old folder exists. If Directory.Move throws, for
                // example because the new folder already exists, the empty catch stops the
                // exception from escaping the static constructor, where it would make every later
                // use of the class throw TypeInitializationException.
                if (Directory.Exists(oldLauncherFolder)) 
                {
                    Directory.Move(oldLauncherFolder, launcherFolder);

                    // After a successful move, the whole old parent folder is removed recursively,
                    // including anything else still inside it.
                    var oldLSFolder = Path.Combine(localAppDataFolder, "SelnotraStudios");
                    if (Directory.Exists(oldLSFolder)) 
                    {
                        Directory.Delete(oldLSFolder, true);
                    }
                }
            } 
            catch (Exception) 
            {}

            // The game profile folder sits beside the launcher folder under the same parent, not
            // inside it.
            GameFolder = Path.Combine(localAppDataFolder, "Selnotra Studios", "Baldur's Gate 3");

            CefCacheFolder = Path.Combine(launcherFolder, "CefCache");
            LogsFolder = Path.Combine(launcherFolder, "Logs");
            SettingsFolder = Path.Combine(launcherFolder, "Settings");
            CacheFolder = Path.Combine(launcherFolder, "Cache");

            // Only the cache folder is created here. LogHelper creates the Logs folder when it
            // first writes, and the other folders are left as they are.
            Directory.CreateDirectory(CacheFolder);

            // Both paths are relative to the process's working directory: DataFolder is its
            // parent, and BinFolder is the bin folder inside that parent. Callers make them
            // absolute with Path.GetFullPath when they use them.
            BinFolder = "../bin";
            DataFolder = "../";
        }

        public static void OpenBG3ProfileFolder()
        {
            OpenInExplorer(GameFolder);
        }

        public static void OpenBG3InstallFolder()
        {
            OpenInExplorer(Path.GetFullPath(DataFolder));
        }

        public static void OpenInExplorer(string path)
        {  
            // A path that is neither a directory nor a file is ignored without logging. Only a
            // failure to start explorer.exe is logged.
            if (!Directory.Exists(path) && !File.Exists(path))
                return;
            try
            {
                Process.Start("explorer.exe", path);
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Couldn't open explorer.exe. {0}", ex.Message);
            }
        }

        public static void DeleteGraphicsSettings()
        {
            try
            {
                // File.Delete does not treat a missing file as an error. Any other exception, such
                // as a locked file or a missing folder, is swallowed, so the caller gets no
                // feedback.
                File.Delete(Path.Combine(FolderHelper.GameFolder, "graphicSettings.lsx"));
            }
            catch (Exception)
            {}
        }

        public static void DeleteKeybindings()
        {
            try
            {
                var path = Path.Combine(GameFolder, "PlayerProfiles", "Public");

                if (!Directory.Exists(path))
                    return;

                // Only inputconfig*.json files directly in the Public profile folder are removed.
                // Each delete is tried on its own, so one failure does not stop the rest, and
                // per-file failures go to the console rather than the log.
                foreach (var file in Directory.GetFiles(path, "inputconfig*.json"))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Unable to delete file {0}. {1}", file, x.Message);
                    }
                }
            }
            catch (Exception x)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to delete keybindings files. {0}", x.Message);
            }
        }

        public static void OpenModsFolder()
        {
            try
            {
                OpenInExplorer(Path.Combine(GameFolder, "Mods"));
            }
            catch(Exception)
            { }
        }

        public static void OpenGameDataFolder()
        {
            try
            {
                // Data under DataFolder is made absolute against the current working directory
                // before its existence is checked.
                OpenInExplorer(Path.GetFullPath(Path.Combine(DataFolder, "Data")));
            }
            catch(Exception)
            { }
        }

    }
}
