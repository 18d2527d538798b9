/*
 * Carries per-recipient data for encryption with mobile-number authentication: a request holds a
 * list of items, and each item's Provided checks treat null and empty alike.
 */
using System.Collections.Generic;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class EncWithAuthItem
    {
        public byte[] KeyEncrypted { get; set; }

        public bool IsKeyProvided()
        {
            return KeyEncrypted != null && KeyEncrypted.Length > 0;
        }

        public bool IsMobileNumberProvided()
        {
            return !string.IsNullOrEmpty(MobileNumber);
        }

        public string MobileNumber { get; set; }
    }
    public class EncWithAuthRequest
    {
        public IList<EncWithAuthItem> IndividualRequests { get; set; }

        public EncWithAuthRequest()
        {
            IndividualRequests = new List<EncWithAuthItem>();
        }
    }
}
