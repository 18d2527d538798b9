/*
 * Extends an upload file request with an optional key that decides whether encryption applies.
 */
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.Shared.Core
{
    public class FileItemToUpload : AttachmentsSendOpRequestFile
    {
        public FileItemToUpload(AttachmentsSendOpRequestFile f) : base(f) { }
        public FileItemToUpload() : base() { }
        public byte[] Key { get; set; }
        /// <summary>
        /// True only for a non-empty key; null or zero-length disables it.
        /// </summary>
        public bool IsEncryptionEnabled { get { return (Key != null && Key.Length > 0); } }
    }
    
}
