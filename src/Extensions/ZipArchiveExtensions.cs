using System.IO;
using System.IO.Compression;

namespace Shared.Extensions
{
    public static class ZipArchiveExtensions
    {
        public static void CreateEntryFromDirectory(this ZipArchive archive, string path)
        {
            var files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                // The entry name is the file path relative to the root, with '/' between folders.
                // For example, root C:\logs and file C:\logs\a\b.txt give a/b.txt, whether or not
                // the root ends in a separator.
                archive.CreateEntryFromFile(file, Path.GetRelativePath(path, file).Replace(Path.DirectorySeparatorChar, '/'), CompressionLevel.Fastest);
            }
        }

        public static void CreateEntryFromString(this ZipArchive archive, string entryName, string content)
        {
            // Disposing the writer closes the entry stream, and in create mode a ZipArchive allows
            // only one open entry at a time.
            using (var writer = new StreamWriter(archive.CreateEntry(entryName, CompressionLevel.Fastest).Open()))
            {
                writer.Write(content);
            }
        }
    }
}
