using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace VelreLia.Shared.Collections
{
    // Newtonsoft.Json is superior to .NET JavaScriptSerializer as of performance reasons
    // Haven't found a generic .NET JSON serializer with a lighter footprint
    public class JsonDictionarySerializer<K, V> : IDictionarySerializer<K, V>
    {
        /// <summary>
        /// Returns false when the file cannot be written. Serialization errors happen before the
        /// try block and are still thrown.
        /// </summary>
        public bool Flush(IDictionary<K, V> dict, string path)
        {
            var json = JsonConvert.SerializeObject(dict);
            try
            {
                File.WriteAllText(path, json);
                return true;
            }
            catch // no exception should be thrown to the caller - clients should handle it accordingly
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike Flush, this throws on a missing file or bad JSON. Null or empty JSON text yields
        /// null.
        /// </summary>
        public Dictionary<K, V> Load(string path)
        {
            var json = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<K, V>>(json);
        }

    }
}
