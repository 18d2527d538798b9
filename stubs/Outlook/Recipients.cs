// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which is not served here:
// recipients and address entries, as the callers use them.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }

        Recipient Add(string Name);
        void Remove(int Index);
    }

    public interface Recipient
    {
        AddressEntry AddressEntry { get; set; }
        string EntryID { get; }
        string Name { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool Resolved { get; }
        OlTrackingStatus TrackingStatus { get; }
        DateTime TrackingStatusTime { get; }
        int Type { get; set; }

        void Delete();
        bool Resolve();
    }

    /// <summary>
    /// Outlook's AddressEntries can be walked with foreach, but this one offers only Count and the
    /// 1-based indexer.
    /// </summary>
    public interface AddressEntries
    {
        int Count { get; }
        AddressEntry this[object Index] { get; }
    }

    public interface AddressEntry
    {
        string Address { get; set; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        string ID { get; }
        AddressEntries Members { get; }
        PropertyAccessor PropertyAccessor { get; }
        string Type { get; set; }

        ExchangeDistributionList GetExchangeDistributionList();
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; set; }
    }

    public interface ExchangeDistributionList
    {
        AddressEntries GetExchangeDistributionListMembers();
    }
}
