/*
 * A file-type filter entry: title, extension, byte value as a string, deny flag and whether it
 * applies to uploads and attachments; Id is virtual.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class FileTypeFilterEntryResponse
    {
        public virtual Guid Id { get; set; }
        public string Title { get; set; }
        public string Extension { get; set; }
        public string ByteValue { get; set; }
        public bool Denied { get; set; }
        public bool ApplyForUpload { get; set; }
        public bool ApplyForAttachments { get; set; }
    }
}
