/*
 * One file's progress: Guid, percentage kept as text, and an uploaded flag.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CloudFileProgressItem
    {
        public Guid Id { get; set; }
        public string Percentage { get; set; }
        public bool IsUploaded { get; set; }
    }
}
