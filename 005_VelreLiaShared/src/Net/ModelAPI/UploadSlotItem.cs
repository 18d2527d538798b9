/*
 * An upload slot with uploader hash and link; GetSlotURL adds a missing trailing slash to the
 * base, then appends Upload/ and the Id.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadSlotItem
    {
        public Guid Id { get; set; }
        public string SlotURL { get; set; }
        public string GetSlotURL(string baseUrl)
        {
            if (!baseUrl.EndsWith("/"))
                baseUrl = baseUrl + "/";

            return baseUrl + "Upload" + "/" + Id.ToString();
        }

        public string UploaderHash { get; set; }
        public string Link { get; set; }
	}
}
