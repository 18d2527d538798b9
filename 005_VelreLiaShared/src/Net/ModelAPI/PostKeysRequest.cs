/*
 * Sends download slot keys in a list field that starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class PostKeysRequest
    {
        public List<DownloadSlotKey> SlotKeys = new List<DownloadSlotKey>();
    }
}
