/*
 * A download slot's files along with its download, protection, salt, password, stamp, expiry,
 * block and last-access state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class DownloadSlotResponse
	{
		public List<DownloadSlotResponseItem> CloudFiles { get; set; }
        public bool Downloadable { get; set; }
        public FileProtectionType ProtectionType { get; set; }
        public string Salt { get; set; }
        public string ProtectionPW { get; set; }
        public string Stamp { get; set; }
        public bool IsExpired { get; set; }
        public bool IsBlocked { get; set; }
        public DateTime? LastWebAccess { get; set; }
        /// <summary>
        /// A byte, so the count ranges from 0 to 255, or it is null.
        /// </summary>
        public byte? MaxFileDownloadsCount { get; set; }
    }
}
