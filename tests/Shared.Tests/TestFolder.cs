using System;
using System.IO;
using Shared.Helpers;
using Xunit;

// Many tests change the working directory, which the library reads its relative paths from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shared.Tests
{
    /// <summary>
    /// A fresh temporary folder that is the working directory until disposed.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        private readonly string m_PreviousDirectory = Directory.GetCurrentDirectory();

        public TestFolder(string workingSubfolder = "")
        {
            Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(Root, workingSubfolder));
            Directory.SetCurrentDirectory(Path.Combine(Root, workingSubfolder));
        }

        public string Root { get; }

        public string Write(string relativePath, string content)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_PreviousDirectory);
            Directory.Delete(Root, true);
        }
    }

    public static class Log
    {
        /// <summary>
        /// What LogHelper appends to its file while the action runs.
        /// </summary>
        public static string WrittenBy(Action action)
        {
            var before = File.Exists(LogHelper.LogFilePath) ? new FileInfo(LogHelper.LogFilePath).Length : 0;
            action();
            var text = File.Exists(LogHelper.LogFilePath) ? File.ReadAllText(LogHelper.LogFilePath) : "";
            return text.Substring((int)Math.Min(before, text.Length));
        }
    }
}
