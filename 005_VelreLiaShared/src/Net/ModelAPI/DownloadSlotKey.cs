/*
 * Pairs a download slot's Guid with its key bytes.
 */
using System;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class DownloadSlotKey
    {
        public Guid DownloadSlotId;
        public byte[] Key;
    }
}
