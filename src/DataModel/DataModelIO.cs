/*
 * Gives derived settings classes JSON persistence through Newtonsoft.Json. Save and Load wrap file
 * handling around Serialize and Deserialize. Serialize writes the whole object as indented UTF-8
 * JSON, and Deserialize populates the existing instance in place, so any value the file does not
 * mention keeps its current value.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace Shared.DataModel
{
    public abstract class DataModelIO
    {
        /// <summary>
        /// Returns false on any failure and drops the exception. A bare file name is saved in the
        /// working directory.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using (var stream = File.Create(path))
                {
                    // Ignore leaves out members whose value equals their default, so the file
                    // holds only the values that differ.
                    Serialize(stream, DefaultValueHandling.Ignore);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the file is missing or unreadable, or when it holds invalid JSON.
        /// Members read before such a failure may already have been overwritten.
        /// </summary>
        public bool Load(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    Deserialize(stream);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void Serialize(Stream stream, DefaultValueHandling defaultValueHandling)
        {
            // UTF8Encoding(false) writes no byte-order mark, and leaveOpen keeps the caller's
            // stream usable after the writer is disposed.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true))
            {
                var serialized = JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
                {
                    DefaultValueHandling = defaultValueHandling
                });
                
                writer.Write(serialized);
                writer.Flush();
            }
        }

        public void Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                var jsonSerializer = new JsonSerializer();
                // Populate fills this instance rather than creating one, which also works from an
                // abstract base.
                jsonSerializer.Populate(jsonReader, this);
            }
        }
    }
}
