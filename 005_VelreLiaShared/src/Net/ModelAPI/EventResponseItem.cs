/*
 * One logged event: ids, verbs, type, timestamp as text, user, IP, file and recipient, a
 * slot-blocked flag, file names and total size as text.
 */
using System;
using System.Collections.Generic;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class EventResponseItem
    {
        public Guid Id { get; set; }
        public Guid LogId { get; set; }
        public IList<string> Verbs { get; set; }
        public string Type { get; set; }
        public string Timestampe { get; set; }
        public string UserName { get; set; }
        public string IP { get; set; }
        public string FileName { get; set; }
        public string RecipientEmailAddress { get; set; }
        public bool SlotBlocked { get; set; }
        public IList<string> FileNames { get; set; }
        public string TotalFileSize { get; set; }
    }
}
