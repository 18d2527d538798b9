/*
 * Holds a Guid and a collection of upload slots that the constructor starts empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class UploadRegistrationResponse
	{
		public UploadRegistrationResponse()
		{
			Slots = new Collection<UploadSlotItem>();
		}

		public ICollection<UploadSlotItem> Slots { get; set; }
		public Guid Id { get; set; }
	}
}
