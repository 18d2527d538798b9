/*
 * Carries an admin's EmailAddress, SendInfoTo and AdminName as three public string fields.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{	
	public class AddAdminRequest
	{
		public string EmailAddress;
        public string SendInfoTo;
        public string AdminName;
    }
}
