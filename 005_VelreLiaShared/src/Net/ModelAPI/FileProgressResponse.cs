/*
 * Carries one flag telling whether a file's upload has finished.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class FileProgressResponse
	{
		public bool IsUploaded { get; set; }
	}

	
}
