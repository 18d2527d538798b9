/*
 * Registers an upload for recipients given as hashes; EmailClientHash and Recipients carry
 * [Required].
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadRegistrationRequest
	{
		public UploadRegistrationRequest()
		{
			Recipients = new Collection<UploadRegistrationRequestRecipient>();
		}
		public string UserName { get; set; }

		[Required]
		public string EmailClientHash { get; set; }

		/// <summary>
		/// The constructor's empty collection still passes [Required], which for non-strings only
		/// rejects null.
		/// </summary>
		[Required]
		public ICollection<UploadRegistrationRequestRecipient> Recipients { get; set; }
		public string UploadMessage { get; set; }
		public string Subject { get; set; }
	}
}
