// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which is not served here:
// the enums the callers use, with the members they name and Outlook's values.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAccountType
    {
        olExchange = 0
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olExchangePublicFolderAddressEntry = 2,
        olExchangeAgentAddressEntry = 3,
        olExchangeOrganizationAddressEntry = 4,
        olExchangeRemoteUserAddressEntry = 5,
        olOutlookContactAddressEntry = 10,
        olOutlookDistributionListAddressEntry = 11,
        olLdapAddressEntry = 20,
        olSmtpAddressEntry = 30,
        olOtherAddressEntry = 40
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olEmbeddeditem = 5
    }

    public enum OlDefaultFolders
    {
        olFolderSentMail = 5
    }

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlTrackingStatus
    {
        olTrackingNone = 0,
        olTrackingDelivered = 1,
        olTrackingRead = 6
    }

    public enum OlUserPropertyType
    {
        olText = 1,
        olNumber = 3,
        olYesNo = 6
    }
}
