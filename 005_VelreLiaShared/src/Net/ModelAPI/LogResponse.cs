/*
 * A log's events, scenario type and file list; Events starts as an empty list, while FileList
 * stays null until set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace VelreLia.Shared.Net.ModelAPI
{
    public class LogResponse
    {
        public LogResponse()
        {
            Events = new List<EventResponseItem>();
        }
        public Guid Id { get; set; }
        public IList<EventResponseItem> Events { get; set; }
        public ScenarioTypes ScenarioType { get; set; }
        public FileListResponse FileList { get; set; }
    }
}
