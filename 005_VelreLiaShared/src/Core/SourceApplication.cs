/*
 * Holds the fixed event-log source names under which Logger entries are written.
 */
namespace VelreLia.Shared.Core
{
    public static class SourceApplication
    {
        public static string OutlookAddIn { get { return "VelreLia Outlook Add-in"; } }
        public static string UploadManager { get { return "VelreLia Upload Manager"; } }
    }
}
