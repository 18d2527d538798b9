/*
 * Carries the from and to email addresses for finalizing an upload request.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadRequestFinalizeRequest
	{
		public string EmailAddressFrom { get; set; }
		public string EmailAddressTo { get; set; }
	}
}
