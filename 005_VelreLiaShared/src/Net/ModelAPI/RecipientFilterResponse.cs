/*
 * Returns main and exception recipient filter rule lists together with a WhiteList flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class RecipientFilterResponse
	{
		public IList<RecipientFilterRuleItem> MainRules { get; set; }
		public IList<RecipientFilterRuleItem> ExceptionRules { get; set; }	
		public bool WhiteList { get; set; }
	}
}
