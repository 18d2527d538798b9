/*
 * Public fields for a new API user's name, email and password.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class AddApiUserRequest
	{
		public string userName;
		public string emailAddress;
		public string password;
	}
}
