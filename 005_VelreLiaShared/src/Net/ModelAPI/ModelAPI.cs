/*
 * ToJson serializes with Json.NET by runtime type, so subclass members appear too.
 */
using System.Xml.Serialization;
using System.Net.Mail;
using VelreLia.Shared.Core;

using Newtonsoft.Json;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class ModelApi
	{
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
