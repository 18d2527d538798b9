/*
 * Pairs a recipient with a download slot key; a static, reassignable field holds a pipe name.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class PendingKey
    {
        public static string PendingKeyPipeName = "_VelreLiaKeyUploadePipe";

        public string Recipient { get; set; }
        public DownloadSlotKey SlotKey { get; set; }
    }
}
