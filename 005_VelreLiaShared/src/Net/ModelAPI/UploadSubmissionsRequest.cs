/*
 * Asks for upload submissions by email client hash alone.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadSubmissionsRequest
	{
		public string EmailClientHash { get; set; }
	}
}
