/*
 * Describes one byte range of an upload job and takes its key, encryption flag and file size from
 * the parent job. The parent is not serialized, so it must be reassigned after a part is read back
 * from JSON.
 */
using Newtonsoft.Json;

namespace VelreLia.Desktop.Uploader.Model
{
    public class UploadFilePart
    {
        [JsonIgnore]
        public byte[] Key => this.UploadFile.Key;
        public bool IsEncryptionEnabled => UploadFile.IsEncryptionEnabled;
        public int Id { get; set; }
        public long FileByteOffset { get; set; }
        public long FileByteEnd { get; set; }
        public bool IsUploaded { get; set; }
        public byte[] PartCtrInitValue { get; set; }
        [JsonIgnore]
        public UploadFile UploadFile { get; set; }

        public long Size => this.FileByteEnd - this.FileByteOffset;

        public long GetBlockSize()
        {
            return this.FileByteEnd - this.FileByteOffset;
        }

        /// <summary>
        /// Example: an encrypted last part of 1,000 bytes holds 984 bytes of data plus the 16-byte
        /// counter.
        /// </summary>
        public int OriginalSize => IsEncryptionEnabled && IsLastPart ? ((int)this.Size) - 16 : (int)Size;

        public bool IsLastPart => this.FileByteEnd == this.UploadFile.FileSize;
    }
}
