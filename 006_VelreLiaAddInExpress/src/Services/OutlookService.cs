using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Services
{
    /// <summary>
    /// What the view models ask of Outlook: the compose window's attachments.
    /// </summary>
    public class OutlookService : IOutlookService
    {
        private readonly AddinModule _module;

        public OutlookService(AddinModule module)
        {
            _module = module;
        }

        /// <summary>
        /// When the pane is disabled, its files become ordinary attachments of the mail in the active
        /// compose window. An enabled pane or an empty list leaves the mail as it is.
        /// </summary>
        public void SwapAttachments(bool Disabled, List<FileModel> Atts)
        {
            if (!Disabled || Atts == null || Atts.Count == 0)
                return;

            Inspector inspector = null;
            object currentItem = null;
            Attachments attachments = null;
            try
            {
                inspector = _module.OutlookApp.ActiveInspector();
                currentItem = inspector?.CurrentItem;
                if (!(currentItem is MailItem mailItem))
                    return;

                attachments = mailItem.Attachments;
                foreach (FileModel file in Atts)
                {
                    Attachment att = null;
                    try
                    {
                        att = attachments.Add(file.FileLocation, OlAttachmentType.olByValue, Type.Missing, file.FileName);
                    }
                    finally
                    {
                        if (att != null)
                            Marshal.ReleaseComObject(att);
                    }
                }
            }
            catch (Exception ex)
            {
                _module.EventLog?.WriteEntry("Error swapping attachments: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
            }
            finally
            {
                if (attachments != null)
                    Marshal.ReleaseComObject(attachments);
                if (currentItem != null)
                    Marshal.ReleaseComObject(currentItem);
                if (inspector != null)
                    Marshal.ReleaseComObject(inspector);
            }
        }

        /// <summary>
        /// An attachment the HTML body shows inline (referenced as "cid:name...") stays in the mail.
        /// </summary>
        public bool IsNotCatchableAttachment(string displayName, int size, string htmlBody)
        {
            return !string.IsNullOrEmpty(displayName) && htmlBody != null
                && htmlBody.IndexOf("cid:" + displayName, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
