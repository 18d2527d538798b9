/*
 * Progress for a file list; a new instance reports Completed as true with an empty Files
 * collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class FileListProgressResponse
	{
		public FileListProgressResponse()
		{
			Completed = true;
			Files = new Collection<CloudFileProgressItem>();
		}

		public bool MaxDownloaded { get; set; }
		public bool Completed { get; set; }
		public ICollection<CloudFileProgressItem> Files { get; set; }
	}
}
