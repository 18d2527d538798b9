/*
 * Classifies an Outlook recipient as external when its address entry's user type is none of the
 * five Exchange types in InternalList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class RecipientHelper
    {
        private static List<OlAddressEntryUserType> InternalList = new List<OlAddressEntryUserType>
        {
            OlAddressEntryUserType.olExchangeOrganizationAddressEntry,
            OlAddressEntryUserType.olExchangeAgentAddressEntry,
            OlAddressEntryUserType.olExchangePublicFolderAddressEntry,
            OlAddressEntryUserType.olExchangeDistributionListAddressEntry,
            OlAddressEntryUserType.olExchangeUserAddressEntry
        };

        public static bool IsExternalUser(Recipient recipient)
        {
            AddressEntry addressEntry = recipient.AddressEntry;
            try
            {
                // Any other type counts as external, such as an SMTP entry or an Outlook contact.
                // The address entry is released even if reading its type throws.
                return !InternalList.Contains(addressEntry.AddressEntryUserType);
            }
            finally
            {
                Marshal.ReleaseComObject(addressEntry);
            }
        }
    }
}
