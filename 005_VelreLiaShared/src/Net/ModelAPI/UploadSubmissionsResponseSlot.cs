/*
 * One submitted upload: its Guid, uploader hash and upload request Guid.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadSubmissionsResponseSlot
	{
		public Guid Id { get; set; }
		public string UploaderHash { get; set; }
		public Guid UploadRequestId { get; set; }
	}
}
