/*
 * Carries one CloudFileFilterType value, named Allowed, in a response.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class SequenceResponse
	{
		public CloudFileFilterType Allowed { get; set; }
	}
}
