/*
 * Links one upload slot Guid with sender and recipient addresses.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadFinalizeRequestItem
	{
		public string EmailFrom { get; set; }
		public string EmailTo { get; set; }
		public Guid UploadSlot { get; set; }
	}
}
