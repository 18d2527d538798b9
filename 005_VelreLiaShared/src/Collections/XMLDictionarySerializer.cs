using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelreLia.Shared.Collections
{
    /// <summary>
    /// Exception-safe XML dict serializer
    /// Attention: Fragile structure! 
    /// Key strings can't start with a digit, might be compromised through special characters
    /// WARNING: Should never be passed untrusted strings from e.g. users, as HTML encoding is not yet implemented!
    /// </summary>
    public class XMLDictionarySerializer<K, V> : IDictionarySerializer<K, V>
    {
        /// <summary>
        /// These converters turn element names and element text back into keys and values. They
        /// must reverse the key's ToString and the value's text form.
        /// </summary>
        public delegate K ToKeyConverter(String k);

        public delegate V ToValueConverter(String v);

        protected ToKeyConverter ToKey;
        protected ToValueConverter ToValue;

        public XMLDictionarySerializer(ToKeyConverter toKey, ToValueConverter toValue)
        {
            this.ToKey = toKey;
            this.ToValue = toValue;
        }

        //http://msdn.microsoft.com/en-us/library/bb308960.aspx
        public Dictionary<K, V> Load(string path)
        {
            // Duplicate element names make ToDictionary throw ArgumentException, and Load catches
            // nothing.
            XElement xml = XElement.Parse(File.ReadAllText(path));

            var newDict = xml.Elements()
                .ToDictionary(e => this.ToKey(e.Name.ToString()),
                                e => this.ToValue(e.Value));

            return newDict;
        }

        //http://stackoverflow.com/questions/6127106/can-i-populate-generic-dictionaryt1-t2-from-xml-file-without-loops
        //http://msdn.microsoft.com/en-us/library/bb387014.aspx
        public bool Flush(IDictionary<K, V> dict, string path)
        {
            try
            {
                // Each key becomes an element name, so a key that is not a valid XML name, such as
                // one starting with a digit or containing a space, makes Flush return false.
                new XElement("root",
                from pair in dict
                select new XElement(pair.Key.ToString(), pair.Value)).Save(path, SaveOptions.OmitDuplicateNamespaces);

                return true;
            }
            catch (Exception)// no exception should be thrown to the caller - clients should handle it accordingly
            {
                return false;
            }
        }
    }
    
    public class XMLStringDictionarySerializer : XMLDictionarySerializer<string, string>
    {
        /// <summary>
        /// Keys and values are kept as text, unchanged.
        /// </summary>
        public XMLStringDictionarySerializer() : base((k) => k, (v) => v) { }
        public static XMLStringDictionarySerializer Instance = new XMLStringDictionarySerializer();
    }
}
