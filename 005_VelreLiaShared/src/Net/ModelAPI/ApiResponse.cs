/*
 * Pairs a user name and password with a flag marking the primary entry.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class ApiResponse
	{
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsPrimary { get; set; }
    }
}
