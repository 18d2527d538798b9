/*
 * An internal class with no members, visible only within its assembly.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	internal class UploadFileParts
	{
	}
}
