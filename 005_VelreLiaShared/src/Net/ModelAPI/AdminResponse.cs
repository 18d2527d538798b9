/*
 * Describes an admin by user name and whether it is marked primary.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class AdminResponse
	{
        public string UserName { get; set; }
        public bool IsPrimary { get; set; }      
    }
}
