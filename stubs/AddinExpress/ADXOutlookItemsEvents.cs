// Stand-in for Add-in Express's folder items events (AddinExpress.MSO.ADXOutlookItemsEvents), which is not served
// here. The module connects it to an Outlook folder; the host calls ItemAdd when an item arrives in that folder.
namespace AddinExpress.MSO
{
    public class ADXOutlookItemsEvents
    {
        public ADXOutlookItemsEvents(ADXAddinModule module)
        {
        }

        /// <summary>The folder whose events are connected, or null.</summary>
        public object FolderObj { get; private set; }

        public bool IsConnected => FolderObj != null;

        public void ConnectTo(object folder)
        {
            FolderObj = folder;
        }

        /// <summary>An item was added to the connected folder.</summary>
        public virtual void ItemAdd(object item, object sourceFolder)
        {
        }
    }
}
