/*
 * Holds CheckAuthResponseItem results in a public list field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CheckAuthResponse
    {
        public IList<CheckAuthResponseItem> Items;
    }
}
