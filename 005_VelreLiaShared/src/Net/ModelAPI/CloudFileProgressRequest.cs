/*
 * Asks about cloud file progress by a token ID string.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CloudFileProgressRequest
	{
		public string TokenID { get; set; }
	}
}
