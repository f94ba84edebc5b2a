/*
 * Holds which game the launcher targets and a map from rendering-backend name to executable path.
 * Defaults point at bg3 with Vulkan and DX11 executables. LoadConfig starts from these defaults
 * and overlays what a JSON file holds; a relative path resolves against the working directory.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Shared.Helpers;

namespace Shared.DataModel.Settings
{
    public class LauncherConfig
    {
        public string Game { get; set; }
        public Dictionary<string, string> Paths { get; set; }

        public const string DEFAULT_CONFIG = "launcher.cfg";
        public const string GAME_BG3 = "bg3";
        public const string GAME_DOS2 = "dos2";
        public const string GAME_DOS = "dos";

        public const string EDITION_DEFINITIVE = "definitive";
        public const string EDITION_CLASSIC = "classic";

        public const string RENDERING_VULKAN = "vulkan";
        public const string RENDERING_DX11 = "dx11";
        
        public LauncherConfig()
        {
            Game = GAME_BG3;
            Paths = new Dictionary<string, string>
            {
                { RENDERING_VULKAN, @"..\bin\bg3.exe" },
                { RENDERING_DX11, @"..\bin\bg3_dx11.exe" }
            };
        }
        
        /// <summary>
        /// Never returns null and never throws. A missing file silently yields the defaults, and an
        /// unreadable or invalid file yields them with an error log.
        /// </summary>
        public static LauncherConfig LoadConfig(string path = DEFAULT_CONFIG)
        {
            var config = new LauncherConfig();

            if (!File.Exists(path))
            {
                return config;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var jsonSerializer = new JsonSerializer();
                    // Game stays bg3 when the file omits it. Newtonsoft reuses the existing Paths
                    // dictionary, so file entries are added to the vulkan and dx11 defaults or
                    // replace them.
                    jsonSerializer.Populate(jsonReader, config);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to load the launcher's config: {0}. Using the default one", ex.ToString());
            }
        
            return config;
        }
    }
}
