// Stand-in for the DMS4Legal document system's client library, which is not served here. It holds the one call the
// add-in makes: the user picks documents, here files from the folder the documents are kept in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DMS4Legal
{
    /// <summary>A document picked in the document system.</summary>
    public class DmsDocument
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string ArchiveUrl { get; set; }
        public string Version { get; set; }
    }

    public static class DmsIntegration
    {
        /// <summary>Lets the user pick documents; null when cancelled.</summary>
        public static IList<DmsDocument> SelectDocuments()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Title = "DMS4Legal" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return dialog.FileNames.Select(f => new DmsDocument
                {
                    Path = f,
                    Name = System.IO.Path.GetFileName(f),
                    ArchiveUrl = new Uri(f).AbsoluteUri,
                    Version = File.GetLastWriteTimeUtc(f).ToString("yyyyMMddHHmmss")
                }).ToList();
            }
        }
    }
}
