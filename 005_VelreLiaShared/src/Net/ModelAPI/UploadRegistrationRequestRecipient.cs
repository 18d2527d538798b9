/*
 * One recipient, given only as a required email hash string.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadRegistrationRequestRecipient
	{
		[Required]
		public string EmailHash { get; set; }
	}
}
