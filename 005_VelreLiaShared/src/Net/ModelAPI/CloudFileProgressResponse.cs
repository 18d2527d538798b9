/*
 * Carries one flag saying whether the upload has finished.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CloudFileProgressResponse
	{
		public bool IsUploaded { get; set; }
	}
}
