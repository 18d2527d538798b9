/*
 * One filter rule: a Guid, pattern text and a FromExceptions flag.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class RecipientFilterRuleItem
	{
		public Guid Id { get; set; }
		public string Pattern { get; set; }
        public bool FromExceptions { get; set; }
	}
}
