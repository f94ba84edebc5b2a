/*
 * Tests mods detection against a game laid out in a temporary folder. The manifest lists each root
 * file with its expected size and is read from a file URI. A differing or unlisted file makes the
 * result Data, and a file in the Mods folder adds mods. The working directory is the game's
 * Launcher subfolder, so the detecter finds the game folder from there.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Shared.Helpers;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// Each test lays out a game folder, runs from its Launcher subfolder and serves the manifest
    /// from a file: address beside it. Only files at the game folder's root can match the manifest on Linux.
    /// </summary>
    public class ModsDetecterTests
    {
        private const string Platform = "Win64";

        /// <summary>
        /// Taken from FolderHelper, not from the test folder, so files put here are not removed by
        /// TestFolder's Dispose.
        /// </summary>
        private static readonly string s_ModsFolder = Path.Combine(FolderHelper.GameFolder, "Mods");

        private static TestFolder LayOutGame(string version)
        {
            // The working directory becomes game/Launcher inside the new root.
            var folder = new TestFolder("game/Launcher");
            folder.Write("game/Launcher/Launcher.exe", "launcher");
            folder.Write("game/Game.exe", "12345");
            folder.Write("game/Data.pak", "123");
            // The listed sizes, 5 and 3, equal the byte lengths of "12345" and "123" written
            // above, so this layout matches the manifest exactly.
            folder.Write($"server/{version}/{Platform}.xml", "<?xml version=\"1.0\"?>\n<root><files><file size=\"5\">Game.exe</file><file size=\"3\">Data.pak</file></files></root>");
            // The trailing slash lets the detecter append "{version}/{Platform}.xml" to the
            // address.
            ModsDetecter.s_ManifestUrl = new Uri(Path.Combine(folder.Root, "server")).AbsoluteUri + "/";
            return folder;
        }

        [Fact]
        public void AnInstallAsListedHasNoMods()
        {
            using (LayOutGame("1.0"))
            {
                Assert.Equal(EModsDetected.None, new ModsDetecter("1.0", Platform, false).AreModsDetected());
            }
        }

        /// <summary>
        /// "1234" gives Data.pak 4 bytes against the listed 3, and Extra.pak is not in the
        /// manifest; either case must report Data.
        /// </summary>
        [Theory]
        [InlineData("Data.pak", "1234")]
        [InlineData("Extra.pak", "added")]
        public void AFileOfAnotherSizeOrNotListedIsData(string file, string content)
        {
            using (var folder = LayOutGame("1.1"))
            {
                folder.Write("game/" + file, content);
                Assert.Equal(EModsDetected.Data, new ModsDetecter("1.1", Platform, false).AreModsDetected());
            }
        }

        [Fact]
        public async Task AFileInTheModsFolderIsModsAndIsReported()
        {
            using (var folder = LayOutGame("1.2"))
            {
                // "altered" is 7 bytes against the listed 3, so the game data differs. Together
                // with the Mods file below, that is expected to give All.
                folder.Write("game/Data.pak", "altered");
                var modFile = Path.Combine(s_ModsFolder, "mod.pak");
                Directory.CreateDirectory(s_ModsFolder);
                File.WriteAllText(modFile, "mod");
                try
                {
                    var detecter = new ModsDetecter("1.2", Platform, false);
                    var result = EModsDetected.None;
                    // The async form passes its result to the callback instead of returning it.
                    await detecter.AreModsDetectedAsync(r => result = r);

                    Assert.Equal(EModsDetected.All, result);
                    Assert.True(ModsDetecter.HasModsInModFolder());

                    var report = Path.Combine(folder.Root, "modded.txt");
                    Assert.True(detecter.SaveModdedFiles(report));
                    var text = File.ReadAllText(report);
                    Assert.Contains("Version: 1.2", text);
                    Assert.Contains($"Platform: {Platform}", text);
                    // The report gives the count of altered or added files, followed by their
                    // names, each on its own line.
                    Assert.Contains("Altered/Added files 1" + Environment.NewLine + "Data.pak", text);
                    Assert.Contains(modFile, text);
                }
                finally
                {
                    // Deleted in finally, since the Mods folder is outside the test folder and
                    // other tests count its contents.
                    File.Delete(modFile);
                }
            }
        }

        [Fact]
        public void WithoutAManifestOnlyTheModsFolderDecides()
        {
            using (var folder = LayOutGame("1.3"))
            {
                folder.Write("game/Data.pak", "altered");
                // There is no manifest under version 9.9, so the altered Data.pak can't be
                // flagged; with an empty Mods folder the result is None.
                Assert.Equal(EModsDetected.None, new ModsDetecter("9.9", Platform, false).AreModsDetected());
            }
        }
    }
}
