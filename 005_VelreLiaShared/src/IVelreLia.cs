/*
 * Exposes to COM a contract that returns Outlook mail items built from files, which callers pass
 * as a string dictionary, a list, an array or a single string.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelreLia.Shared
{
    [ComVisible(true)]
    public interface IVelreLia
    {
        Microsoft.Office.Interop.Outlook.MailItem CreateMailWithFiles(IDictionary<string, string> filesList);
        Microsoft.Office.Interop.Outlook.MailItem CreateMailWithFiles(IList<string> filesList);
        Microsoft.Office.Interop.Outlook.MailItem CreateMailWithFilesArray(string[] files);
        Microsoft.Office.Interop.Outlook.MailItem CreateMailWithFile(string file);
    }
}
