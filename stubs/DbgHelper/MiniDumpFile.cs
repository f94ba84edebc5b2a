// Stand-in for the outside DbgHelper library: reads the module list of a Windows minidump file.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DbgHelper
{
    /// <summary>
    /// A minidump on disk. The file is opened again for each read, so no handle stays open.
    /// </summary>
    public class MiniDumpFile
    {
        private const uint Signature = 0x504D444D; // "MDMP"
        private const uint ModuleListStream = 4;
        private const int ModuleSize = 108;

        private readonly string m_Path;

        private MiniDumpFile(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Throws when the file is missing or doesn't start with a minidump header.
        /// </summary>
        public static MiniDumpFile OpenExisting(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < 32 || reader.ReadUInt32() != Signature)
                {
                    throw new InvalidDataException($"\"{path}\" is not a minidump file.");
                }
            }

            return new MiniDumpFile(path);
        }

        /// <summary>
        /// The modules of the module list stream, in file order; empty when the dump has none.
        /// </summary>
        public MiniDumpModule[] ReadModuleList()
        {
            var modules = new List<MiniDumpModule>();

            using (var reader = new BinaryReader(File.OpenRead(m_Path)))
            {
                reader.BaseStream.Position = 8;
                uint streamCount = reader.ReadUInt32();
                uint directoryRva = reader.ReadUInt32();

                for (uint i = 0; i < streamCount; i++)
                {
                    reader.BaseStream.Position = directoryRva + i * 12;
                    uint streamType = reader.ReadUInt32();
                    reader.ReadUInt32();
                    uint rva = reader.ReadUInt32();

                    if (streamType != ModuleListStream)
                    {
                        continue;
                    }

                    reader.BaseStream.Position = rva;
                    uint moduleCount = reader.ReadUInt32();
                    for (uint m = 0; m < moduleCount; m++)
                    {
                        modules.Add(ReadModule(reader, rva + 4 + m * ModuleSize));
                    }

                    break;
                }
            }

            return modules.ToArray();
        }

        /// <summary>
        /// Reads the MINIDUMP_MODULE at offset: its name and the file version of its
        /// VS_FIXEDFILEINFO.
        /// </summary>
        private static MiniDumpModule ReadModule(BinaryReader reader, long offset)
        {
            reader.BaseStream.Position = offset + 20;
            uint nameRva = reader.ReadUInt32();
            reader.BaseStream.Position = offset + 32;
            uint versionMS = reader.ReadUInt32();
            uint versionLS = reader.ReadUInt32();

            reader.BaseStream.Position = nameRva;
            int nameLength = (int)reader.ReadUInt32();
            string name = Encoding.Unicode.GetString(reader.ReadBytes(nameLength));

            return new MiniDumpModule
            {
                FileName = name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1),
                FileVersion = $"{versionMS >> 16}.{versionMS & 0xFFFF}.{versionLS >> 16}.{versionLS & 0xFFFF}"
            };
        }
    }

    public class MiniDumpModule
    {
        public string FileName { get; set; }
        public string FileVersion { get; set; }
    }
}
