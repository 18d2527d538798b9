/*
 * A bearer token plus the DateTime until which it stays valid.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class AuthenticationResponse
	{
		public string BearerToken { get; set; }
		public DateTime ValidUntil { get; set; }
	}
}
