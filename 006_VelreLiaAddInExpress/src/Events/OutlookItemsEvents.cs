/*
 * When a sent mail arrives in the Sent Items folder (AddinModule.CheckEventsConnection connects
 * these events there), ItemAdd puts the files the mail was sent with back on the stored copy as
 * attachments. It also writes the module's LastDownloadId as a user property and saves the mail.
 * The handler runs only when ReAddAttachmentsAfterSent is 2. It reads whatever LastDownloadId the
 * module holds at that moment, which is the id of the latest send.
 */
using AddinExpress.MSO;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.Shared.Net.ModelAPI;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Events
{
    public class OutlookItemsEvents : ADXOutlookItemsEvents
    {

        public OutlookItemsEvents(ADXAddinModule module) : base(module)
        {
        }

        public override void ItemAdd(object item, object sourceFolder)
        {
            // A missing module gives null, which is not 2, so the handler also does nothing before
            // the add-in instance exists.
            if (AddinModule.CurrentInstance?.ReAddAttachmentsAfterSent != 2)
            {
                return;
            }

            // Only mail items are handled; any other item added to the folder is left alone.
            if (!(item is MailItem))
            {
                return;
            }

            MailItem mail = null;
            Attachments attachments = null;
            UserProperties userProperties = null;
            UserProperty userProperty = null;

            try
            {
                mail = (MailItem)item;
                attachments = mail.Attachments;

                // A null list from AttachmentsHelper.GetFileList means there is nothing to re-add,
                // and the mail is then neither changed nor saved.
                List<AttachmentsSendOpRequestFile> fileList = AttachmentsHelper.GetFileList(mail, false);

                if (fileList == null)
                {
                    return;
                }

                foreach (AttachmentsSendOpRequestFile file in fileList)
                {
                    Attachment att = null;
                    // Each file is added by value, so the stored mail carries its own copy; a file
                    // that fails is logged and the loop goes on with the next one.
                    try
                    {
                        att = attachments.Add(file.FileLocation, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    }
                    catch (Exception ex)
                    {
                        AddinModule.CurrentInstance.EventLog?.WriteEntry("Error adding attachment: \n " + ex.Message + " \n " + ex.StackTrace, EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (att != null)
                            Marshal.ReleaseComObject(att);
                    }
                }

                // The slot id is written in its own try, so a failure here still leaves the
                // re-added attachments to be saved below.
                try
                {
                    userProperties = mail.UserProperties;
                    userProperty = userProperties.Add("DownloadSlotId", OlUserPropertyType.olNumber, Type.Missing, Type.Missing);
                    userProperty.Value = AddinModule.CurrentInstance.LastDownloadId;
                }
                catch (Exception ex)
                {
                    AddinModule.CurrentInstance.EventLog?.WriteEntry("Error adding DownloadSlotId: \n " + ex.Message + " \n " + ex.StackTrace, EventLogEntryType.Error);
                }

                // One save commits both the re-added attachments and the slot id property.
                Helpers.MailItemHelper.SaveSafe(mail, AddinModule.CurrentInstance.EventLog, "AfterItemAdd");
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog?.WriteEntry("Error adding attachments: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
            }
            finally
            {
                // COM objects are released in the reverse order they were obtained; each is
                // null-checked because an early return or exception can leave later ones unset.
                if (userProperty != null)
                    Marshal.ReleaseComObject(userProperty);
                if (userProperties != null)
                    Marshal.ReleaseComObject(userProperties);
                if (attachments != null)
                    Marshal.ReleaseComObject(attachments);
                if (mail != null)
                    Marshal.ReleaseComObject(mail);
            }
        }
    }
}
