/*
 * Batches recipients to submit; the constructor starts an empty collection so recipients can be
 * added directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class EmailSubmissionRequest
	{
		public EmailSubmissionRequest()
		{
			Recipients = new Collection<EmailSubmissionRequestRecipient>();
		}

		public ICollection<EmailSubmissionRequestRecipient> Recipients { get; set; }
	}
}
