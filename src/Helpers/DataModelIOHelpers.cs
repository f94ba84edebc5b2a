/*
 * Copies one data-model object into another by serializing the source into an in-memory stream and
 * deserializing that stream into the target. Clone makes a new instance and fills it the same way.
 */
using Shared.DataModel;
using System.IO;
using Newtonsoft.Json;

namespace Shared.Helpers
{
    public static class DataModelIOHelpers
    {
        public static bool Copy<T>(T from, T to) where T : DataModelIO, new()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    from.Serialize(stream, DefaultValueHandling.Include);
                    // Rewind the stream so that Deserialize reads what was just written from its
                    // start.
                    stream.Seek(0, SeekOrigin.Begin);
                    to.Deserialize(stream);
                }
            }
            catch
            {
                // Any exception from serializing or deserializing is swallowed here, and the
                // caller only sees false.
                return false;
            }

            return true;
        }

        public static T Clone<T>(T item) where T : DataModelIO, new()
        {
            T result = new T();
            Copy(item, result);
            return result;
        }
    }

}
