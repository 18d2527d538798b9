/*
 * One message to submit: to and from addresses, subject and a TokenID string.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class EmailSubmissionRequestRecipient
	{
		public string EmailTo { get; set; }
		public string EmailFrom { get; set; }
		public string Subject { get; set; }
		public string TokenID { get; set; }
	}
}
