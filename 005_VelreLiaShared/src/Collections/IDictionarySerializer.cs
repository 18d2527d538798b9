/*
 * Contract for writing a dictionary to a file path and reading one back.
 */
using System.Collections.Generic;

namespace VelreLia.Shared.Collections
{
    public interface IDictionarySerializer<K, V>
    {
        bool Flush(IDictionary<K, V> dict, string path);
        Dictionary<K, V> Load(string path);
    }
}
