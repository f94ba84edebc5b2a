/*
 * Decides whether the game install has been altered by comparing every file under the data folder
 * against a downloaded manifest of expected relative paths and sizes. A non-empty Mods folder in
 * the profile is reported as a separate flag. The constructor sets up the exclusion lists and
 * deletes cached manifests for other versions. It then starts a background task that downloads
 * this version's manifest and parses it into m_ReferenceData. AreModsDetected and SaveModdedFiles
 * both wait for that task before reading the dictionary. A file counts as altered when no
 * exclusion rule applies and its size differs from the manifest or its path is absent from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace Shared.Helpers
{
    public class ModsDetecter
    {
        //Mods Detection
        Dictionary<string, long> m_ReferenceData;
        List<string> m_ExcludedFolders;
        List<string> m_ExcludedFiles;
        List<string> m_ExcludedPatterns;
        string[] m_ExcludedExts;
        string[] m_ExcludedBinExts;
        string m_ReferenceFile;
        string m_GameVersion;
        string m_Platform;
        bool m_UsingTestEnv;

        /// <summary>
        /// Filled once by the background task started in the constructor. The public methods wait
        /// on it before reading m_ReferenceData.
        /// </summary>
        Task m_DownloadTask;

        /// <summary>
        /// Where the file manifests are served: base/version/platform.xml, and
        /// base/test/version/platform.xml in the test environment.
        /// </summary>
        public static string s_ManifestUrl = "https://installer-manifest.example/";

        public ModsDetecter(string gameVersion, string platform, bool usingTestEnv)
        {
            m_UsingTestEnv = usingTestEnv;
            m_ReferenceData = new Dictionary<string, long>();
            m_ExcludedExts = new string[] { ".log", ".vdf", ".comment.txt", ".dxdiag.xml", ".dmp", ".state", ".mods.txt" };
            m_ExcludedBinExts = new string[] { ".txt" };
            m_ExcludedFiles = new List<string> { "dxdiag.xml", "language.lsx", "steam_appid.txt", "desktop.ini" };
            // Excluded folders are substrings tested against the whole path, so bin\db matches
            // wherever it appears.
            m_ExcludedFolders = new List<string> { @"bin\db", "!Downloads", "Launcher", "DigitalDeluxe" };
            // These regular expressions are tested against the file name only, so an unanchored
            // pattern such as bin matches any file name that contains it.
            m_ExcludedPatterns = new List<string> { @"^CrashDump - .*\.txt$", @"bin" };
            m_ExcludedFiles.AddRange(new List<string>{ "gog.ico", "goggame-galaxyFileList.ini", "goglog.ini", "Launch Baldur's Gate 3.lnk", "support.ico" });
            m_ExcludedPatterns.AddRange(new List<string> { @"^unins\d{3}.[a-z]{3}$", @"goggame-[0-9]+\.info", @"goggame-[0-9]+\.hashdb", @"goggame-[0-9]+\.ico" });
            // Test and live manifests get distinct cache names; for example, version 4.1 on
            // platform x64 gives test_4.1_x64_manifest.xml or 4.1_x64_manifest.xml.
            if(usingTestEnv)
                m_ReferenceFile = Path.Combine(FolderHelper.CacheFolder, $"test_{gameVersion}_{platform}_manifest.xml");
            else
                m_ReferenceFile = Path.Combine(FolderHelper.CacheFolder, gameVersion + "_" + platform + "_manifest.xml");
            m_GameVersion = gameVersion;
            m_Platform = platform;

            // Runs before the download, so only the manifest for this version, platform and
            // environment stays in the cache.
            DeletePreviousManifestVersions();

            // Parsing always follows the download attempt. If the download failed, parsing fails
            // on the missing file, logs the error and leaves m_ReferenceData empty.
            m_DownloadTask = Task.Run(() =>
            {
                DownloadReferenceFileListing();
                ParseReferenceFileListing();
            });
        }

        public EModsDetected AreModsDetected()
        {
            // Blocks until the manifest task finishes. An exception thrown inside the task
            // resurfaces here wrapped in an AggregateException.
            m_DownloadTask.Wait();

            EModsDetected result = EModsDetected.None;

            if (HasModsInModFolder())
            {
                result |= EModsDetected.Mods;
            }

            // With no manifest data, only the Mods folder result is returned, because otherwise
            // every non-excluded file would count as altered.
            if(m_ReferenceData.Count == 0)
            {
                return result;
            }

            try
            {
                var allfiles = Directory.GetFiles(FolderHelper.DataFolder, "*", SearchOption.AllDirectories);
                foreach (var fileName in allfiles)
                {
                    // The scan stops at the first altered file, because the flag is all the result
                    // needs.
                    if (IsAltered(fileName))
                    {
                        result |= EModsDetected.Data;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to complete mods detection. {0}", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Runs detection on a thread-pool thread and invokes the callback on that same thread.
        /// </summary>
        public Task AreModsDetectedAsync(Action<EModsDetected> onCompletion)
        {
            return Task.Run(() => 
            {
                onCompletion(AreModsDetected());
            });
        }

        public bool SaveModdedFiles(string path)
        {
            try
            {
                m_DownloadTask.Wait();

                var listOfFiles = new List<string>();
                var allfiles = Directory.GetFiles(FolderHelper.DataFolder, "*", SearchOption.AllDirectories);
                foreach (var fileName in allfiles)
                {
                    // Uses the same path form as IsAltered, so ../Data\x.pak is listed as
                    // Data\x.pak, matching the manifest's keys.
                    var relativePath = Path.GetRelativePath(FolderHelper.DataFolder, Path.Combine(".", fileName));
                    if (IsAltered(fileName))
                    {
                        listOfFiles.Add(relativePath);
                    }
                }

                var sb = new StringBuilder();
                sb.AppendLine($"Version: {m_GameVersion}");
                sb.AppendLine($"Platform: {m_Platform}");
                sb.AppendLine();
                sb.AppendLine("-------------------------");
                sb.AppendLine($"Altered/Added files {listOfFiles.Count}");
                foreach (var fileName in listOfFiles)
                {
                    sb.AppendLine(fileName);
                }

                var modFolderFiles = FilesInModsFolder();
                sb.AppendLine();
                sb.AppendLine("-------------------------");
                sb.AppendLine($"Files in Mods folder {modFolderFiles.Count}");
                foreach (var fileName in modFolderFiles)
                {
                    sb.AppendLine(fileName);
                }

                // Overwrites any existing file at path. Any failure during the scan or the write
                // is logged and reported as false.
                File.WriteAllText(path, sb.ToString());

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to save the list of modded files. {0}", ex.Message);
            }

            return false;
        }

        public Task SaveModdedFilesAsync(string path, Action<bool> onCompletion)
        {
            return Task.Run(() =>
            {
                onCompletion(SaveModdedFiles(path));
            });
        }

        public Task SaveModdedFilesAsync(string path)
        {
            // The returned task is a Task<bool> that carries SaveModdedFiles' result.
            return Task.Run<bool>(() => {
                return SaveModdedFiles(path);
            });
        }

        private void DeletePreviousManifestVersions()
        {
            try
            {
                var cacheDir = FolderHelper.CacheFolder;
                var extension = "_manifest.xml";
                var files = Directory.GetFiles(cacheDir, "*" + extension);
                foreach (var filePath in files)
                {
                    // Every *_manifest.xml in the cache is deleted except this instance's own
                    // file, including manifests from the other environment.
                    if (filePath != m_ReferenceFile)
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to the previous version of the file manifest. {0}", ex.Message);
            }
        }

        private bool DownloadReferenceFileListing()
        {
            if (File.Exists(m_ReferenceFile))
            {
                File.Delete(m_ReferenceFile);
            }

            string url;
            // Test manifests sit under an extra test segment ahead of the version.
            if (m_UsingTestEnv)
                url = Path.Combine(s_ManifestUrl, "test", m_GameVersion, $"{m_Platform}.xml");
            else
                url = Path.Combine(s_ManifestUrl, m_GameVersion, $"{m_Platform}.xml");

            // DownloadFile logs and swallows its own failures, so success is judged only by
            // whether the file now exists. The delete above stops a stale copy from passing that
            // check.
            WebHelpers.DownloadFile(url, m_ReferenceFile, 10000);

            if (!File.Exists(m_ReferenceFile))
            {
                LogHelper.Write(eLogLevel.Error, "Unable to download the reference file listing");
                return false;
            }

            return true;
        }

        private bool ParseReferenceFileListing()
        {
            var doc = new XmlDocument();
            try
            {
                using (var reader = new StreamReader(m_ReferenceFile))
                {
                    // The first line is skipped before XML parsing, so the manifest must have
                    // exactly one line before its XML starts.
                    reader.ReadLine();
                    doc.Load(reader);
                }

                foreach (XmlNode n in doc.SelectSingleNode("root/files").ChildNodes)
                {
                    // Each child of root/files gives a path, with forward slashes turned into
                    // backslashes to match GetRelativePath keys, and its size attribute. A
                    // duplicate path makes Add throw, which ends parsing but keeps the entries
                    // added before it.
                    m_ReferenceData.Add(n.InnerText.Replace('/', '\\'), long.Parse(n.Attributes["size"].Value));
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, ex.Message);
                return false;
            }
        }

        private bool IsExcludedPattern(string fileName, string pattern)
        {
            var regex = new Regex(pattern, RegexOptions.Compiled);
            return regex.IsMatch(fileName);
        }

        private bool IsAltered(string path)
        {
            var fileName = Path.GetFileName(path);
            var relativePath = Path.GetRelativePath(FolderHelper.DataFolder, Path.Combine(".", path));

            // We exclude everything that's considered a 'fake' modded file
            // or that doesn't makes the game unstable

            FileInfo info = new FileInfo(path);

            // Files under bin\ also fall under the rule that ignores .txt files.
            var isBin = relativePath.StartsWith(@"bin\");

            // The idea would be to use xxhash or md5, but GetHash are really not performant
            // using file size is the least expensive way to check any modified file
            // even if it will fail some times
            if (m_ExcludedFolders.Any(path.Contains) ||
                m_ExcludedExts.Any(path.EndsWith) ||
                    m_ExcludedFiles.Any(fileName.Equals) ||
                        m_ExcludedPatterns.Any(pattern => IsExcludedPattern(fileName, pattern)) ||
                            (m_ReferenceData.ContainsKey(relativePath) && m_ReferenceData[relativePath] == info.Length) ||
                                (isBin && m_ExcludedBinExts.Any(path.EndsWith)))
            {
                // Reached when an exclusion applies or the size equals the manifest entry; for
                // example, Data\x.pak listed at 1024 bytes and still 1024 bytes. A changed size or
                // an unlisted path falls through to true.
                return false;
            }

            return true;
        }

        private static List<string> FilesInModsFolder()
        {
            var result = new List<string>();

            try
            {
                // This is the same Mods folder as Path.Combine(FolderHelper.GameFolder, "Mods"),
                // built independently here.
                var modsDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Selnotra Studios", "Baldur's Gate 3", "Mods");
                if (!Directory.Exists(modsDataFolder))
                    return result;

                // Subfolders are included, so any file at all in the tree makes HasModsInModFolder
                // true.
                var allFiles = Directory.GetFiles(modsDataFolder, "*", SearchOption.AllDirectories);
                foreach (var fileName in allFiles)
                {
                    result.Add(fileName);
                }


            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to get the files in the Mods folder. {0}", ex.Message);
            }

            return result;
        }

        public static bool HasModsInModFolder()
        {
            return FilesInModsFolder().Count > 0;
        }
    }
}
