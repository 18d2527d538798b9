using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using VelreLia.AddIn.Express.VM;

namespace AddinExpress.Extensions
{
    /// <summary>
    /// The add-in's extensions of its Outlook forms and of a mail's attachments.
    /// </summary>
    public static class AddinExtensions
    {
        /// <summary>
        /// Marshals the action to the control's thread when called from another thread, and
        /// otherwise runs it directly.
        /// </summary>
        public static void UpdateControl(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Counts the attachments the add-in may take into its pane (catchable) and those it must
        /// leave in the mail (uncatchable, as IOutlookService.IsNotCatchableAttachment tells, e.g.
        /// an image the HTML body shows inline).
        /// </summary>
        public static (int catchable, int uncatchable) CountCatchableAttachments(this Attachments attachments, string htmlBody)
        {
            int catchable = 0;
            int uncatchable = 0;
            // Outlook collections are 1-based.
            for (int i = 1; i <= attachments.Count; i++)
            {
                Attachment attachment = null;
                try
                {
                    attachment = attachments[i];
                    if (ViewModelLocator.OutlookService.IsNotCatchableAttachment(attachment.DisplayName, attachment.Size, htmlBody))
                        uncatchable++;
                    else
                        catchable++;
                }
                finally
                {
                    if (attachment != null)
                        Marshal.ReleaseComObject(attachment);
                }
            }
            return (catchable, uncatchable);
        }
    }
}
