/*
 * Unit checks for small shared helpers: zip extensions, locale discovery, the game's language
 * file, log line format, DelegateCommand and ViewModelBase change notification. Most tests work
 * inside a TestFolder so relative paths resolve against a fresh working directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Input;
using Shared.Commands;
using Shared.Extensions;
using Shared.Helpers;
using Shared.ViewModel;
using Xunit;

namespace Shared.Tests
{
    public class MiscTests
    {
        /// <summary>
        /// Runs with and without a trailing separator on the folder path; both must give the same
        /// entry names.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("/")]
        public void ZipEntriesAreNamedRelativeToTheRoot(string trailingSeparator)
        {
            using (var folder = new TestFolder())
            using (var stream = new MemoryStream())
            {
                folder.Write("logs/a/b.txt", "b");
                // leaveOpen is true so the MemoryStream survives disposing the writing archive.
                // The archive has to be disposed before reading, because the zip's central
                // directory is written on dispose.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    archive.CreateEntryFromDirectory(Path.Combine(folder.Root, "logs") + trailingSeparator);
                    archive.CreateEntryFromString("note.txt", "hello");
                }

                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                using (var reader = new StreamReader(archive.GetEntry("note.txt").Open()))
                {
                    // Entries are named relative to the added folder, so "logs/a/b.txt" becomes
                    // "a/b.txt" with forward slashes, and the string entry follows it.
                    Assert.Equal(new[] { "a/b.txt", "note.txt" }, archive.Entries.Select(e => e.FullName));
                    Assert.Equal("hello", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void AvailableCulturesAreTheLocalesBesideTheAssembly()
        {
            // The locales folder sits beside the library assembly, not in the working directory,
            // so a TestFolder can't hold it.
            var locales = Path.Combine(Path.GetDirectoryName(typeof(LanguageHelper).Assembly.Location), "locales");
            Directory.CreateDirectory(locales);
            File.WriteAllText(Path.Combine(locales, "en.csv"), "Title,Title");
            File.WriteAllText(Path.Combine(locales, "fr-FR.csv"), "Title,Titre");
            try
            {
                // Sorted before comparing so the test doesn't rely on file enumeration order. The
                // file names, minus ".csv", become the culture names.
                Assert.Equal(new[] { "en", "fr-FR" }, LanguageHelper.EnumerateAvailableCultures().Select(c => c.Name).OrderBy(n => n));
            }
            finally
            {
                // Removed in finally so later tests don't find these locales.
                Directory.Delete(locales, true);
            }
        }

        [Theory]
        [InlineData("French", "fr")]
        [InlineData("LatinSpanish", "es-419")]
        [InlineData(null, null)]
        public void GameCultureComesFromTheGamesLanguageFile(string language, string culture)
        {
            // The working directory is Root/Launcher, while the language file goes to
            // Root/Data/Localization, one level above it.
            using (var folder = new TestFolder("Launcher"))
            {
                // With a null language no file is written, and the culture must fall back to the
                // installed UI culture.
                if (language != null)
                {
                    folder.Write("Data/Localization/language.lsx", "<save><region id=\"Config\"><node id=\"root\"><children><node id=\"ConfigEntry\">"
                        + $"<attribute id=\"Value\" value=\"{language}\" /></node></children></node></region></save>");
                }

                Assert.Equal(culture ?? CultureInfo.InstalledUICulture.Name, LanguageHelper.GetGameCulture().Name);
            }
        }

        [Fact]
        public void LogLinesCarryTheLevelAndTheFormattedMessage()
        {
            // Log.WrittenBy returns only the text appended during this call, so earlier log
            // content can't affect the check.
            var written = Log.WrittenBy(() => LogHelper.Write(eLogLevel.Error, "Unable to read {0}", "file.txt"));

            // The message's {0} is replaced by "file.txt"; the test expects Error written as " 3 "
            // just before the message, and the line ends with a newline.
            Assert.EndsWith(" 3 Unable to read file.txt" + Environment.NewLine, written);
        }

        [Fact]
        public void DelegateCommandRunsItsActionAndAsksItsPredicate()
        {
            object executed = null;
            // Without a predicate, CanExecute must return true for any parameter, including null.
            ICommand command = new DelegateCommand(p => executed = p);
            ICommand guarded = new DelegateCommand(p => { }, p => (string)p == "yes");

            command.Execute("parameter");

            Assert.Equal("parameter", executed);
            Assert.True(command.CanExecute(null));
            Assert.True(guarded.CanExecute("yes"));
            Assert.False(guarded.CanExecute("no"));
        }

        private class NamedViewModel : ViewModelBase
        {
            private string m_Name;

            /// <summary>
            /// SetValue writes the field and raises PropertyChanged only when the value differs,
            /// and returns whether it changed.
            /// </summary>
            public bool SetName(string name) => SetValue(ref m_Name, name, "Name");
            /// <summary>
            /// SetValueForceNotify raises PropertyChanged even when the value is unchanged.
            /// </summary>
            public bool ForceName(string name) => SetValueForceNotify(ref m_Name, name, "Name");
        }

        [Fact]
        public void ViewModelNotifiesOnlyChangesUnlessForced()
        {
            var viewModel = new NamedViewModel();
            var notified = new List<string>();
            viewModel.PropertyChanged += (s, e) => notified.Add(e.PropertyName);

            Assert.True(viewModel.SetName("a"));
            // Setting the same value again returns false and adds no notification.
            Assert.False(viewModel.SetName("a"));
            Assert.Equal(new[] { "Name" }, notified);

            // The forced setter still reports no change (false), yet a second "Name" notification
            // is raised.
            Assert.False(viewModel.ForceName("a"));
            Assert.Equal(new[] { "Name", "Name" }, notified);
        }
    }
}
