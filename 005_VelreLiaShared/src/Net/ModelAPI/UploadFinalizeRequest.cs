/*
 * Lists upload slots to finalize with their from and to addresses; the constructor starts the
 * collection empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadFinalizeRequest
	{
		public UploadFinalizeRequest()
		{
			UploadSlots = new Collection<UploadFinalizeRequestItem>();
		}
		public ICollection<UploadFinalizeRequestItem> UploadSlots { get; set; }
	}
}
