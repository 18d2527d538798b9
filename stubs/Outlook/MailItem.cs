// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which is not served here.
// It holds only the shapes that the callers use; without COM nothing implements them at run time.
namespace Microsoft.Office.Interop.Outlook
{
    public interface _MailItem
    {
    }

    public interface MailItem : _MailItem
    {
    }
}
