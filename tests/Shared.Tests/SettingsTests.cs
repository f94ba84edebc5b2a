/*
 * Tests Preferences persistence, migration of old config versions, copying and cloning, and
 * LauncherConfig loading. Preferences tests use the shared DefaultFilePath and prepare that file
 * themselves. LauncherConfig tests run in a TestFolder, so the config file is read from the
 * working directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Shared.DataModel.Settings;
using Xunit;

namespace Shared.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PreferencesSavedAreLoadedByANewInstance()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Preferences.DefaultFilePath));
            // The old file is deleted first so Load can only see what this Save writes.
            File.Delete(Preferences.DefaultFilePath);
            var saved = new Preferences
            {
                SelectedCulture = new CultureInfo("fr-FR"),
                DefaultRenderingBackend = eRenderingBackend.Vulkan,
                DefaultEdition = eEdition.Classic,
                SendStats = false,
                TestEnvUser = "tester"
            };

            Assert.True(saved.Save());
            var loaded = new Preferences();
            Assert.True(loaded.Load());

            Assert.Equal("fr-FR", loaded.SelectedCulture.Name);
            Assert.Equal(eRenderingBackend.Vulkan, loaded.DefaultRenderingBackend);
            Assert.Equal(eEdition.Classic, loaded.DefaultEdition);
            Assert.False(loaded.SendStats);
            Assert.Equal("tester", loaded.TestEnvUser);
            // ConfigVersion is not set above, yet it must load as the current version, so Save
            // writes it.
            Assert.Equal(Preferences.s_CurrentConfigVersion, loaded.ConfigVersion);
        }

        [Theory]
        [InlineData(1, eRenderingBackend.DX11, false)]
        [InlineData(2, eRenderingBackend.Vulkan, true)]
        [InlineData(3, eRenderingBackend.Vulkan, false)]
        public void OldVulkanConfigsAreMigrated(int configVersion, eRenderingBackend backend, bool overridden)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Preferences.DefaultFilePath));
            // A raw JSON file with an old ConfigVersion and Vulkan as backend. Doubled braces in
            // the interpolated string give literal JSON braces.
            File.WriteAllText(Preferences.DefaultFilePath, $"{{ \"ConfigVersion\": {configVersion}, \"DefaultRenderingBackend\": {(int)eRenderingBackend.Vulkan} }}");

            var preferences = new Preferences();
            Assert.True(preferences.Load());

            // Version 1 must drop Vulkan for DX11 without an override; version 2 keeps Vulkan and
            // sets the override; version 3 is left as written.
            Assert.Equal(backend, preferences.DefaultRenderingBackend);
            Assert.Equal(overridden, preferences.OverrideRenderingBackend);
        }

        [Fact]
        public void CopyFromAndCloneCarryEveryValue()
        {
            // Every writable property is changed from its default, so a property that CopyFrom or
            // Clone forgets shows up as a mismatch.
            var properties = typeof(Preferences).GetProperties().Where(p => p.CanWrite).ToArray();
            var source = new Preferences();
            foreach (var property in properties)
            {
                var value = property.GetValue(source);
                var type = property.PropertyType;
                // bool is negated, string, uint and CultureInfo get fixed values, and any other
                // type is treated as an int-based enum and flipped with 1 - value, so 0 becomes 1
                // and 1 becomes 0. A new property of another type would fail this cast and needs
                // its own case here.
                property.SetValue(source, type == typeof(bool) ? !(bool)value
                    : type == typeof(string) ? "changed"
                    : type == typeof(uint) ? 7u
                    : type == typeof(CultureInfo) ? new CultureInfo("de-DE")
                    : Enum.ToObject(type, 1 - (int)value));
            }

            var copy = new Preferences();
            // CopyFrom reports success with true; Clone builds a new instance.
            Assert.True(copy.CopyFrom(source));
            var clone = source.Clone();

            foreach (var property in properties)
            {
                Assert.Equal(property.GetValue(source), property.GetValue(copy));
                Assert.Equal(property.GetValue(source), property.GetValue(clone));
            }
        }

        [Fact]
        public void SaveToABareFileNameWritesTheWorkingDirectory()
        {
            // The TestFolder makes a fresh working directory, so a bare file name saves there and
            // Dispose removes it.
            using (new TestFolder())
            {
                Assert.True(new Preferences { TestEnvUser = "bare" }.Save("name.json"));

                var loaded = new Preferences();
                Assert.True(loaded.Load("name.json"));
                Assert.Equal("bare", loaded.TestEnvUser);
            }
        }

        [Fact]
        public void LauncherConfigKeepsDefaultsTheFileLeavesOut()
        {
            using (var folder = new TestFolder())
            {
                // No config file exists yet, so every value is a built-in default.
                var defaults = LauncherConfig.LoadConfig();
                Assert.Equal(LauncherConfig.GAME_BG3, defaults.Game);
                Assert.Equal(@"..\bin\bg3.exe", defaults.Paths[LauncherConfig.RENDERING_VULKAN]);

                // The file sets only Game and one path; the dx11 path checked below must keep its
                // default, so loading fills in values instead of replacing the whole Paths map.
                folder.Write(LauncherConfig.DEFAULT_CONFIG, "{ \"Game\": \"dos2\", \"Paths\": { \"vulkan\": \"game.exe\" } }");
                var config = LauncherConfig.LoadConfig();
                Assert.Equal(LauncherConfig.GAME_DOS2, config.Game);
                Assert.Equal("game.exe", config.Paths[LauncherConfig.RENDERING_VULKAN]);
                Assert.Equal(@"..\bin\bg3_dx11.exe", config.Paths[LauncherConfig.RENDERING_DX11]);

                // Invalid JSON is expected to give the defaults rather than throw.
                folder.Write(LauncherConfig.DEFAULT_CONFIG, "{ not json");
                Assert.Equal(LauncherConfig.GAME_BG3, LauncherConfig.LoadConfig().Game);
            }
        }
    }
}
