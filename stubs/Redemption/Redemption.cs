// Stand-in for Redemption's interop assembly (namespace Redemption), which is not served here.
// It holds only the shapes that the callers use; without COM nothing implements them at run time.
// Collections are 1-based, as in Redemption; optional arguments are those the callers leave out.
using System;
using System.Runtime.InteropServices;

namespace Redemption
{
    public interface RDOSession
    {
        RDOAddressBook AddressBook { get; }
        RDOAddressEntry CurrentUser { get; }

        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
    }

    public interface RDOAddressBook
    {
        RDOAddressEntry ResolveName(string Name);
    }

    public interface RDOAddressEntry
    {
        string Name { get; set; }
        string SMTPAddress { get; }
    }

    public interface RDOFolder
    {
        RDOItems Items { get; }
    }

    public interface RDOItems
    {
        RDOMail Add([Optional] object Type);
    }

    public interface RDOMail
    {
        /// <summary>A MAPI property of the message, by its property tag.</summary>
        object this[object PropTag] { get; set; }

        RDOAttachments Attachments { get; }
        object Parent { get; }
        RDORecipients Recipients { get; set; }
        RDOAddressEntry Sender { get; set; }
        bool Sent { get; set; }
        DateTime SentOn { get; set; }
        RDOAddressEntry SentOnBehalfOf { get; set; }
        bool UnRead { get; set; }
        RDOUserProperties UserProperties { get; }

        void CopyTo(object DestObj);
        RDOMail Move(RDOFolder DestFolder);
        void Save();
    }

    public interface RDOAttachments
    {
        int Count { get; }
        RDOAttachment this[object Index] { get; }

        RDOAttachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Clear();
    }

    public interface RDOAttachment
    {
        string ContentID { get; set; }
        string DisplayName { get; set; }
        string FileName { get; set; }
        bool Hidden { get; set; }
        int Position { get; set; }
        int Type { get; set; }

        void SaveAsFile(string Path);
    }

    public interface RDORecipients
    {
        int Count { get; }
        RDORecipient this[object Index] { get; }

        RDORecipient Add(object Name);
        void Clear();
    }

    public interface RDORecipient
    {
        string SMTPAddress { get; }
        int Type { get; set; }

        bool Resolve([Optional] object ShowDialog, [Optional] object ParentWndHandle);
    }

    public interface RDOUserProperties
    {
        RDOUserProperty Add(string Name, rdoUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
    }

    public interface RDOUserProperty
    {
        object Value { get; set; }
    }

    /// <summary>
    /// Only two members here. Redemption's rdoDefaultFolders also lists the other default folders,
    /// such as the inbox.
    /// </summary>
    public enum rdoDefaultFolders
    {
        olFolderSentMail = 5,
        olFolderDrafts = 16
    }

    public enum rdoUserPropertyType
    {
        olText = 1
    }
}
