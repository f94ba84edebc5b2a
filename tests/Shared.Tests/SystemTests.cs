/*
 * Tests the dxdiag report helpers, settings deletion and handing folders and links to the system.
 * The generated report is checked against /proc/cpuinfo and /proc/meminfo, so the generation test
 * reads Linux files. Parsing must leave a field null when its node is absent, and return null for
 * a missing file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.Helpers;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// Runs with stubs/bin first on PATH, where dxdiag.exe, explorer.exe and xdg-open stand in for
    /// the Windows host's programs.
    /// </summary>
    public class SystemTests
    {
        [Fact]
        public async Task DxdiagReportHoldsThisMachinesProcessorAndMemory()
        {
            using (var folder = new TestFolder())
            {
                var report = Path.Combine(folder.Root, "dxdiag.xml");
                // The report is generated and then parsed from the same path, so parsing depends
                // on generation having finished writing it.
                await DxdiagHelpers.GenerateDxdiagReport(report);

                var info = DxdiagHelpers.ParseDxdiagReport(report);
                // Splitting on the first ':' only keeps any colons in the model name; the value is
                // then trimmed.
                var processor = File.ReadLines("/proc/cpuinfo").First(l => l.StartsWith("model name")).Split(':', 2)[1].Trim();
                // The first line of /proc/meminfo holds the total in kB. For example, 16384000 kB
                // divides to 16000, which is expected as "16000MB RAM".
                var memoryKb = long.Parse(File.ReadLines("/proc/meminfo").First().Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1]);
                Assert.Equal(processor, info.CPU);
                Assert.Equal($"{memoryKb / 1024}MB RAM", info.RAM);
                Assert.NotNull(info.GPU);
            }
        }

        [Fact]
        public void DxdiagReportMissingANodeLeavesOnlyThatFieldNull()
        {
            using (var folder = new TestFolder())
            {
                // Processor and card name are present, but the memory node and the driver version
                // node are left out.
                var report = folder.Write("dxdiag.xml", "<DxDiag><SystemInformation><Processor>CPU</Processor></SystemInformation>"
                    + "<DisplayDevices><DisplayDevice><CardName>GPU</CardName></DisplayDevice></DisplayDevices></DxDiag>");

                var info = DxdiagHelpers.ParseDxdiagReport(report);
                Assert.Equal("CPU", info.CPU);
                Assert.Equal("GPU", info.GPU);
                Assert.Null(info.RAM);
                Assert.Null(info.GPUVersion);

                Assert.Null(DxdiagHelpers.ParseDxdiagReport(Path.Combine(folder.Root, "missing.xml")));
            }
        }

        [Fact]
        public void DeletingSettingsRemovesOnlyTheirFiles()
        {
            // Placed under FolderHelper.GameFolder, where the delete methods look.
            var graphics = Path.Combine(FolderHelper.GameFolder, "graphicSettings.lsx");
            var profile = Path.Combine(FolderHelper.GameFolder, "PlayerProfiles", "Public");
            Directory.CreateDirectory(profile);
            File.WriteAllText(graphics, "");
            File.WriteAllText(Path.Combine(profile, "inputconfig_p1.json"), "");
            File.WriteAllText(Path.Combine(profile, "inputconfig.json"), "");
            File.WriteAllText(Path.Combine(profile, "profile.lsf"), "");

            FolderHelper.DeleteGraphicsSettings();
            // The test expects both inputconfig files to be removed and profile.lsf to stay.
            FolderHelper.DeleteKeybindings();

            Assert.False(File.Exists(graphics));
            Assert.Equal(new[] { "profile.lsf" }, Directory.GetFiles(profile).Select(Path.GetFileName));
        }

        [Fact]
        public void FoldersAndLinksAreHandedToTheSystem()
        {
            Directory.CreateDirectory(FolderHelper.GameFolder);

            // An empty log delta means neither call logged anything while opening the folder or
            // the link.
            Assert.Equal("", Log.WrittenBy(() =>
            {
                FolderHelper.OpenBG3ProfileFolder();
                HyperlinkHelpers.Navigate("https://example.com/");
            }));
        }
    }
}
