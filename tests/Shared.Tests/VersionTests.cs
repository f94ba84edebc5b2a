/*
 * Tests how VersionHelpers gets a version from a crash dump's modules and from the configured game
 * executable. WriteDump builds the smallest file MiniDumpFile can read: a header, one directory
 * entry for the module list stream, the modules, then their names. Which module and which
 * executable count is decided by the LauncherConfig in the working directory.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Shared.DataModel.Settings;
using Shared.Helpers;
using Xunit;

namespace Shared.Tests
{
    public class VersionTests
    {
        /// <summary>
        /// Writes a minidump holding only a module list stream, one module per name and version.
        /// </summary>
        private static void WriteDump(string path, params (string Name, uint VersionMS, uint VersionLS)[] modules)
        {
            // The 32-byte header is followed by one 12-byte directory entry, so the module list
            // starts at offset 44.
            const int moduleListRva = 32 + 12;
            // The names follow the module records: with two modules the first name is at 44 + 4 +
            // 2 * 108 = 264.
            var nameRva = moduleListRva + 4 + modules.Length * 108;

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // The signature that MiniDumpFile.OpenExisting checks, then the header version,
                // one stream, and the directory at offset 32.
                writer.Write(0x504D444Du);
                writer.Write(0xA793u);
                writer.Write(1u);
                writer.Write(32u);
                // The 16 zero bytes fill the header out to 32 bytes.
                writer.Write(new byte[16]);
                // The directory entry: stream type 4 (module list), its size, then its offset.
                writer.Write(4u);
                writer.Write((uint)(4 + modules.Length * 108));
                writer.Write((uint)moduleListRva);
                writer.Write((uint)modules.Length);
                foreach (var module in modules)
                {
                    // Each 108-byte record puts the name offset at byte 20 and the two version
                    // words at bytes 32 and 36. These are the offsets ReadModule reads from, so
                    // these writes must stay in step with it.
                    writer.Write(new byte[20]);
                    writer.Write((uint)nameRva);
                    writer.Write(new byte[8]);
                    writer.Write(module.VersionMS);
                    writer.Write(module.VersionLS);
                    writer.Write(new byte[108 - 40]);
                    // The next name starts after this one's 4-byte length and UTF-16 bytes. For
                    // example, "ntdll.dll" takes 4 + 18 = 22 bytes, so the following name is at
                    // 264 + 22 = 286.
                    nameRva += 4 + Encoding.Unicode.GetByteCount(module.Name);
                }

                foreach (var module in modules)
                {
                    // Names are written in the same order as the records, so each lands at the
                    // offset computed for it above.
                    writer.Write((uint)Encoding.Unicode.GetByteCount(module.Name));
                    writer.Write(Encoding.Unicode.GetBytes(module.Name));
                }
            }
        }

        [Fact]
        public void DumpVersionOfTheDefaultGameIsPadded()
        {
            using (var folder = new TestFolder())
            {
                var dump = Path.Combine(folder.Root, "crash.dmp");
                WriteDump(dump, (@"C:\Windows\System32\kernel32.dll", 0x000A0000, 0x4A610000), (@"D:\Game\bin\bg3.exe", 0x00040005, 0x00060007));

                Assert.Equal("4.1.1.0506007", VersionHelpers.GetDumpVersion(dump));
            }
        }

        [Fact]
        public void DumpVersionOfAnotherGameIsTheModulesOwn()
        {
            using (var folder = new TestFolder())
            {
                folder.Write(LauncherConfig.DEFAULT_CONFIG, "{ \"Game\": \"dos2\" }");
                var dump = Path.Combine(folder.Root, "crash.dmp");
                WriteDump(dump, ("ntdll.dll", 0x000A0000, 0), ("D:/Game/EoCApp.exe", 0x00030006, 0x00510002));

                Assert.Equal("3.6.81.2", VersionHelpers.GetDumpVersion(dump));
            }
        }

        [Fact]
        public void DumpVersionOfAFileThatIsNoDumpIsEmpty()
        {
            using (var folder = new TestFolder())
            {
                // The text is at least 32 bytes, so OpenExisting gets as far as the signature
                // check and throws. GetDumpVersion is expected to turn that into an empty string.
                Assert.Equal("", VersionHelpers.GetDumpVersion(folder.Write("crash.dmp", "not a dump, but long enough to hold a header")));
            }
        }

        [Fact]
        public void GameVersionIsReadFromTheConfiguredExe()
        {
            using (var folder = new TestFolder())
            {
                // Two library assemblies with known file versions serve as the executables whose
                // versions are read.
                var definitive = typeof(JsonConvert).Assembly.Location;
                var classic = typeof(Assert).Assembly.Location;
                folder.Write(LauncherConfig.DEFAULT_CONFIG, JsonConvert.SerializeObject(new { Paths = new { vulkan = definitive } }));

                Assert.StartsWith("13.0.3", VersionHelpers.GetGameVersion(new Preferences()));

                // The anonymous type's property names become the keys "definitive" and "classic".
                // Without a DefaultEdition, definitive is used; with Classic, the classic path is
                // used.
                folder.Write(LauncherConfig.DEFAULT_CONFIG, JsonConvert.SerializeObject(new { Game = "dos2", Paths = new { definitive, classic } }));

                Assert.StartsWith("13.0.3", VersionHelpers.GetGameVersion(new Preferences()));
                Assert.StartsWith("2.9.3", VersionHelpers.GetGameVersion(new Preferences { DefaultEdition = eEdition.Classic }));

                folder.Write(LauncherConfig.DEFAULT_CONFIG, JsonConvert.SerializeObject(new { Paths = new { vulkan = "missing.exe" } }));

                // When the configured exe does not exist, GetGameVersion is expected to return
                // this fixed value instead of failing.
                Assert.Equal("1.0.0.1", VersionHelpers.GetGameVersion(new Preferences()));
            }
        }
    }
}
