/*
 * A file as shown to users: readable name and size text, Guid, deleted flag and a list of verbs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class FileResponse
	{
		public string HumanFileName { get; set; }
		public Guid Id { get; set; }
		public string HumanFileSize { get; set; }
		public bool Deleted { get; set; }
		public IList<string> Verbs { get; set; }
	}
}
