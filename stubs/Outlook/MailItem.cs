// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which is not served here.
// It holds only the shapes that the callers use; without COM nothing implements them at run time.
// Collections are 1-based, as in Outlook; optional arguments are those the callers leave out.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _MailItem
    {
        Attachments Attachments { get; }
        string Body { get; set; }
        bool DeleteAfterSubmit { get; set; }
        string EntryID { get; }
        Inspector GetInspector { get; }
        string HTMLBody { get; set; }
        object MAPIOBJECT { get; }
        bool OriginatorDeliveryReportRequested { get; set; }
        object Parent { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool ReadReceiptRequested { get; set; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; set; }
        AddressEntry Sender { get; set; }
        DateTime SentOn { get; }
        NameSpace Session { get; }
        string Subject { get; set; }
        bool UnRead { get; set; }
        UserProperties UserProperties { get; }

        object Copy();
        void Display();
        object Move(MAPIFolder DestFldr);
        void Save();
        void Send();
    }

    /// <summary>
    /// Outlook's MailItem also takes in the item's events, such as Send and Write, but this one has
    /// only _MailItem's members.
    /// </summary>
    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// Outlook's Attachments can be walked with foreach, but this one offers only Count and the
    /// 1-based indexer.
    /// </summary>
    public interface Attachments
    {
        int Count { get; }
        Attachment this[object Index] { get; }

        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(int Index);
    }

    public interface Attachment
    {
        string DisplayName { get; set; }
        int Index { get; }
        int Position { get; }
        PropertyAccessor PropertyAccessor { get; }
        int Size { get; }
        OlAttachmentType Type { get; }

        void Delete();
        void SaveAsFile(string Path);
    }

    public interface UserProperties
    {
        int Count { get; }
        UserProperty this[object Index] { get; }

        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
        UserProperty Find(string Name, [Optional] object Custom);
        void Remove(int Index);
    }

    public interface UserProperty
    {
        string Formula { get; set; }
        string Name { get; }
        OlUserPropertyType Type { get; }
        string ValidationFormula { get; set; }
        string ValidationText { get; set; }
        object Value { get; set; }

        void Delete();
    }

    public interface PropertyAccessor
    {
        string BinaryToString(object Value);
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }
}
