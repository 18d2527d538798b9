/*
 * Holds a sequence of event items alongside a separate TotalRows count.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class EventResponse
	{
		public IEnumerable<EventResponseItem> Events { get; set; }
		public int TotalRows { get; set; }
	}
}
