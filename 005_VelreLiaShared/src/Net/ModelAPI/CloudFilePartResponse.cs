/*
 * Names a cloud file by string ID together with one part number.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CloudFilePartResponse
	{
		public string CloudFileID { get; set; }
		public int CloudFilePartNumber { get; set; }
	}
}
