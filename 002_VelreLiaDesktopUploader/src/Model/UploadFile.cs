using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using VelreLia.Crypto;
using VelreLia.Shared.Core;
using Newtonsoft.Json;

namespace VelreLia.Desktop.Uploader.Model
{
    /// <summary>
    /// One queued file: the send metadata of the Inbox job plus its parts. The job and its progress
    /// file are this object as JSON; the cancellation state is not saved.
    /// </summary>
    public class UploadFile : FileItemToUpload
    {
        /// <summary>
        /// Bytes per part, as DebugHelper.CalcNumberOfChunks counts them.
        /// </summary>
        public const int PartSize = 1048576;

        public List<UploadFilePart> UploadFileParts { get; set; }

        /// <summary>
        /// Counter the file's encryption starts from; it is uploaded at the end of the last part.
        /// </summary>
        public byte[] FileCtrInitValue { get; set; }

        /// <summary>
        /// Parts uploaded so far (a field: the parts increment it with Interlocked).
        /// </summary>
        public int counter;

        [JsonIgnore]
        public CancellationTokenSource TokenSource { get; } = new CancellationTokenSource();

        [JsonIgnore]
        public CancellationToken CancellationToken => TokenSource.Token;

        /// <summary>
        /// Splits [0, FileSize) into parts numbered from 1. For an encrypted file FileSize already
        /// counts the 16-byte counter that the last part carries whole: a part that would end
        /// inside it ends before it, and the last part may then carry the counter alone.
        /// </summary>
        public void BuildParts()
        {
            if (IsEncryptionEnabled)
                FileCtrInitValue = AesCounterMode.GenerateCounter();

            UploadFileParts = new List<UploadFilePart>();
            for (long offset = 0, end; offset < FileSize; offset = end)
            {
                end = Math.Min(offset + PartSize, FileSize);
                if (IsEncryptionEnabled && FileSize - end > 0 && FileSize - end < 16)
                    end = FileSize - 16;
                UploadFileParts.Add(new UploadFilePart
                {
                    Id = UploadFileParts.Count + 1,
                    FileByteOffset = offset,
                    FileByteEnd = end,
                    PartCtrInitValue = IsEncryptionEnabled ? AesCounterMode.PredictCounterValAfterEnc(FileCtrInitValue, offset) : null,
                    UploadFile = this
                });
            }
        }

        /// <summary>
        /// The parts' link to their file is not saved: it is restored after every load.
        /// </summary>
        [OnDeserialized]
        private void RestoreFileLinks(StreamingContext context)
        {
            UploadFileParts?.ForEach(p => p.UploadFile = this);
        }
    }
}
