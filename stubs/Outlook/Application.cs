// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which is not served here:
// the application, its session, windows, folders and accounts, as the callers use them.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook's Application also raises application events such as ItemSend, but this one has
    /// none.
    /// </summary>
    public interface Application
    {
        NameSpace Session { get; }

        Inspector ActiveInspector();
        object CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
    }

    public interface NameSpace
    {
        Accounts Accounts { get; }
        Recipient CurrentUser { get; }

        Recipient CreateRecipient(string RecipientName);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        Store GetStoreFromID(string ID);
    }

    public interface Explorer
    {
        Selection Selection { get; }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Selection
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface MAPIFolder
    {
    }

    /// <summary>
    /// Here Folder does not extend MAPIFolder, unlike Outlook's Folder, which does.
    /// </summary>
    public interface Folder
    {
        string StoreID { get; }
    }

    public interface Store
    {
    }

    public interface Accounts
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Account
    {
        OlAccountType AccountType { get; }
        string SmtpAddress { get; }
        string UserName { get; }
    }
}
