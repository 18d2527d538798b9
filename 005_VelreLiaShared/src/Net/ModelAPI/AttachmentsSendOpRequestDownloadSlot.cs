/*
 * Download slot keyed by Guid; GetSlotURL appends the Id to the base, first adding a slash if the
 * base lacks one.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class AttachmentsSendOpRequestDownloadSlot
	{
		public Guid Id { get; set; }
		public string SlotURL { get; set; }
		public string GetSlotURL(string baseUrl)
		{
			if (!baseUrl.EndsWith("/"))
				baseUrl = baseUrl + "/";

			return baseUrl + Id.ToString();
		}
		public string Link { get; set; }
	}
}
