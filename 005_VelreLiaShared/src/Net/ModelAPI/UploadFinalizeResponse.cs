/*
 * Declares no members, so an instance carries no data at all.
 */
using System.Xml.Serialization;


namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadFinalizeResponse
	{
	}
}
