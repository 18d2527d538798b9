/*
 * Returns upload submission slots in a collection the constructor starts empty, so callers can add
 * without a null check.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadSubmissionsResponse
	{
		public UploadSubmissionsResponse()
		{
			UploadSlots = new Collection<UploadSubmissionsResponseSlot>();
		}

		public ICollection<UploadSubmissionsResponseSlot> UploadSlots { get; set; }
	}
}
