/*
 * Carries the list of recipient email addresses to check.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CheckAuthRequest
    {
        public IList<string> RecipEmails { get; set; }
    }
}
