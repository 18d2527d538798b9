/*
 * The old admin password and the new one entered twice, as fields.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class ChangeAdminPassReq
	{
		public string OldPass;
		public string NewPass;
		public string NewPassRep;
	}
}
