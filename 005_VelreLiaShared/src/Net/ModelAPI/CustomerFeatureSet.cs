/*
 * Five on/off feature switches for a customer; the empty constructor leaves each one false, and
 * the other copies them from another set.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CustomerFeatureSet
    {
        /// <summary>
        /// A null argument throws here, and a new switch must be copied here as well or copies will
        /// lose it.
        /// </summary>
        public CustomerFeatureSet(CustomerFeatureSet features)
        {
            FileTypeBlocking = features.FileTypeBlocking;
            Blacklisting = features.Blacklisting;
            Logging = features.Logging;
            Branding = features.Branding;
            PublicUpload = features.PublicUpload;
        }

        public CustomerFeatureSet()
        {
        }

        public bool FileTypeBlocking { get; set; }
        public bool Blacklisting { get; set; }
        public bool Logging { get; set; }
        public bool Branding { get; set; }
        public bool PublicUpload { get; set; }
    }
}
