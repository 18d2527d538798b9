/*
 * Ties a Guid to a list of files held in a public field that starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class FileListResponse
    {
        public Guid Id { get; set; }
        public IList<FileResponse> Files = new List<FileResponse>();
    }
}
