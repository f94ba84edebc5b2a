/*
 * Finds which UI cultures the launcher ships, and which culture the game itself is set to.
 * Available cultures come from the names of the .csv files in a locales folder beside this
 * assembly. The game culture is read from an XML settings file, three special game names are
 * mapped to fixed tags, and any other name is matched by English name. When the file or value is
 * missing, or no culture matches, the installed UI culture is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Shared.Helpers
{
    public static class LanguageHelper
    {
        public static IEnumerable<CultureInfo> EnumerateAvailableCultures()
        {
            // Directory.GetFiles throws if the locales folder is missing. Only failures to create
            // a culture are caught below.
            var files = Directory.GetFiles(Path.Combine(new DirectoryInfo(Path.GetDirectoryName(typeof(LanguageHelper).Assembly.Location)).FullName, "locales"), "*.csv");

            var result = new List<CultureInfo>();
            foreach (var file in files)
            {
                try
                {
                    // The file name without its extension must be a culture name, so
                    // locales/fr-FR.csv yields fr-FR. An unknown name throws
                    // CultureNotFoundException, which is logged and skipped.
                    result.Add(new CultureInfo(Path.GetFileNameWithoutExtension(file)));
                }
                catch (Exception ex)
                {
                    LogHelper.Write(eLogLevel.Error, "Unsupported culture: {0}", ex.Message);
                }
            }

            return result;
        }

        public static CultureInfo GetGameCulture()
        {
            var defaultCulture = CultureInfo.InstalledUICulture;

            if (!File.Exists(FileHelper.GameLanguageSettingsFilePath))
                return defaultCulture;


            var document = new XmlDocument();
            using (var stream = File.OpenRead(FileHelper.GameLanguageSettingsFilePath))
            {
                // Load throws on malformed XML, and nothing here catches it.
                document.Load(stream);
            }

            // A node missing at any step gives null through the null-conditional chain below.
            var node = document.SelectSingleNode("/save/region[@id='Config']/node[@id='root']/children/node[@id='ConfigEntry']/attribute[@id='Value']");

            string language = node?.Attributes?["value"]?.Value;

            if (language == null)
                return defaultCulture;

            if (string.Equals(language, "Chinese", StringComparison.OrdinalIgnoreCase))
                return new CultureInfo("zh-Hans");
            if (string.Equals(language, "ChineseTraditional", StringComparison.OrdinalIgnoreCase))
                return new CultureInfo("zh-Hant");
            if (string.Equals(language, "LatinSpanish", StringComparison.OrdinalIgnoreCase))
                return new CultureInfo("es-419");

            // The game's language name is matched case-insensitively against each culture's
            // EnglishName; for example, "French" gives the neutral fr culture. SingleOrDefault
            // throws if two cultures share that English name.
            return CultureInfo.GetCultures(CultureTypes.AllCultures).SingleOrDefault(c => string.Equals(c.EnglishName, language, StringComparison.OrdinalIgnoreCase)) ?? defaultCulture;
        }
    }
}
