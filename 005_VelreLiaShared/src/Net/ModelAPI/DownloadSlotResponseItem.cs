/*
 * One file of a download slot; the DownloadUrl setter can fill FileId from the URL, and the access
 * count and latest access come from AccessEvents.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class DownloadSlotResponseItem
    {
        private string _downloadUrl;

		public Guid FileId { get; set; }
		public string FileName { get; set; }
        public string FileSize { get; set; }
		public long FileSizeInBytes { get; set; }
		public string DownloadUrl 
        {
            get 
            {
                return _downloadUrl; 
            }
            set
            {
                _downloadUrl = value;

                // Only fills FileId while it is still Guid.Empty, so an id set before the URL is
                // kept, while one set after it replaces the parsed id.
                if (FileId.Equals(Guid.Empty) && !string.IsNullOrWhiteSpace(_downloadUrl))
                {
                    //https://.../Sends/27310F41-34D5-4EF8-9EE5-7BCEF3E0F963/Files/A7237085-846B-4230-B514-1CE6CD86E45E

                    const string pattern = @"https?://([^/]+/)+([0-9A-F]{8}[-]?([0-9A-F]{4}[-]?){3}[0-9A-F]{12})(/|$)";

                    // Captures the last GUID segment, followed by a slash or the end, dashes
                    // optional, case ignored. In the example above that is the GUID after Files.
                    var match = Regex.Match(_downloadUrl, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Guid fileId;
                    // A failed match or parse leaves FileId empty; the URL is stored either way.
                    if (match.Success && Guid.TryParse(match.Groups[2].Value, out fileId))
                        FileId = fileId;
                }
            }
        }
        public bool Encrypted { get; set; }
        public bool IsExpired { get; set; }
        public bool IsBlocked { get; set; }
        public int AccessEventsCount
        {
            get
            {
                // Null AccessEvents counts as zero.
                if (AccessEvents == null)
                    return 0;

                return AccessEvents.Length;
            }
        }
        public DateTime? LastAccessEvent
        {
            get
            {
                if (AccessEvents == null || AccessEvents.Length == 0)
                    return null;

                // Max picks the latest timestamp; ToLocalTime treats Utc or Unspecified kinds as
                // UTC and leaves Local ones unchanged.
                return AccessEvents.Max().ToLocalTime();
            }
        }

        public DateTime[] AccessEvents { get; set; }
	}
}
