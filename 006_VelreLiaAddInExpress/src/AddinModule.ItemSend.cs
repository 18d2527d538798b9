using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using VelreLia.AddIn.Express.Forms;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.Model;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Shared.Net.ModelAPI;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express
{
    public partial class AddinModule
    {
        /// <summary>
        /// Set while the mails of an upload request go out, so that their own sends go as they are.
        /// </summary>
        private bool _sendingRequests;

        /// <summary>
        /// Outlook's send of an item: a mail whose pane holds files hands them to the server and the
        /// upload manager, one whose request pane is armed asks its recipients for files, any other
        /// goes as it is. The send is cancelled when the user declines or the server can't be reached.
        /// </summary>
        private void AddinModule_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            var mailItem = e.Item as MailItem;
            if (mailItem == null || _sendingRequests)
                return;

            Inspector inspector = null;
            Recipients recipients = null;
            try
            {
                inspector = mailItem.GetInspector;
                var form = filesFormItem.GetForm(inspector) as InspectorAdxFilesFormWPF;
                var requestForm = requestFormItem.GetForm(inspector) as InspectorAdxRequestFormWPF;
                var method = SendHelper.GetSendMethod(DisableOutgoing, form?.Disabled == false,
                    form?.SelectedFiles.Count > 0 || form?.ConsumeAttachments == AttachmentConsumation.Consume, requestForm?.MyVM.Armed == true);
                if (method == SendMethod.Traditional)
                    return;

                recipients = mailItem.Recipients;
                var addresses = new RecipientsHelper(this, InternalDomains, EventLog).GetEmailAddresses(recipients);
                var helper = new SendHelper(ApiClient, CacheFolder, EventLog);
                if (method == SendMethod.WithFiles)
                    e.Cancel = !SendWithFiles(mailItem, form, addresses, helper);
                else
                    e.Cancel = !SendWithRequest(mailItem, addresses, helper, requestForm.MyVM.RequestMessage);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                EventLog?.WriteEntry("Error sending through VelreLia: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
                ViewModelLocator.DialogService.ShowMessage(ex.GetBaseException().Message, true);
            }
            finally
            {
                if (recipients != null)
                    Marshal.ReleaseComObject(recipients);
                if (inspector != null)
                    Marshal.ReleaseComObject(inspector);
            }
        }

        /// <summary>
        /// With ConfirmRecipients or ConfirmAttachments the user confirms what goes to whom; false
        /// cancels the send.
        /// </summary>
        private bool ConfirmSend(MailItem mailItem, List<RecipientsModel> addresses, List<AttachmentModel> attachments, List<FileModel> files)
        {
            return !(ConfirmRecipients || ConfirmAttachments) || ViewModelLocator.DialogService.ShowRecipientConfirmationDialog(
                new RecipientConfirmationArgs { mailBody = mailItem.Body, recipients = addresses, attachments = attachments, files = files });
        }

        /// <summary>
        /// The pane's files, and the mail's attachments when the pane consumes them (all but those the
        /// body shows inline), go to the server under the pane's limits and security, then to the
        /// upload manager; the mail gets the download link instead of the consumed attachments.
        /// </summary>
        private bool SendWithFiles(MailItem mailItem, InspectorAdxFilesFormWPF form, List<RecipientsModel> addresses, SendHelper helper)
        {
            // Each file's new tag maps to its FileModel or Attachment (FilterContent's hash list) and to
            // the file the upload manager reads (an attachment's temp copy).
            var hashList = new Dictionary<Guid, object>();
            var files = new Dictionary<Guid, FileModel>();
            var filesList = form.SelectedFiles.Select(f => f.ToFileModel()).ToList();
            var consumed = new List<AttachmentModel>();
            Attachments attachments = null;
            try
            {
                foreach (var file in filesList)
                {
                    var tag = Guid.NewGuid();
                    hashList[tag] = file;
                    files[tag] = file;
                }

                attachments = mailItem.Attachments;
                string htmlBody = mailItem.HTMLBody;
                for (int i = 1; form.ConsumeAttachments == AttachmentConsumation.Consume && i <= attachments.Count; i++)
                {
                    Attachment attachment = attachments[i];
                    if (_outlookService.IsNotCatchableAttachment(attachment.DisplayName, attachment.Size, htmlBody))
                    {
                        Marshal.ReleaseComObject(attachment);
                        continue;
                    }
                    var tag = Guid.NewGuid();
                    hashList[tag] = attachment;
                    files[tag] = new FileModel { FileLocation = attachment.SaveAsTempFile(), FileName = attachment.DisplayName };
                    consumed.Add(new AttachmentModel { FileName = files[tag].FileLocation, DisplayName = attachment.DisplayName, Size = attachment.Size });
                }

                if (files.Count == 0)
                    return true;
                if (!ConfirmSend(mailItem, addresses, consumed, filesList))
                    return false;

                var security = form.SecuritySetting;
                PasswordSettingsModel passwordSettings = null;
                if (security == SecuritySetting.EncryptionNoAuth || security == SecuritySetting.PwProtection)
                {
                    passwordSettings = form.SecurityPasswordSettings ?? ViewModelLocator.DialogService.ShowPasswordSettingsDialog(null, false);
                    if (passwordSettings == null)
                        return false;
                }

                var request = SendHelper.CreateRequest(files, addresses, mailItem.Subject, ApiClient.UserName, security, passwordSettings,
                    form.ExpirationDateTime, form.MaxFileDownloadsCount);
                // End-to-end encryption: a new key, which each recipient gets by its public key or its mobile number.
                byte[] key = null;
                List<PendingKey> pendingKeys = null;
                if (security == SecuritySetting.EndToEndEncryption)
                {
                    key = SendHelper.NewFileKey();
                    pendingKeys = helper.AddEncWithAuthRequest(request, key, AskMobileNumbers);
                    if (pendingKeys == null)
                        return false;
                    // The recipients skipped in the mobile-number dialog leave the mail too.
                    MailItemHelper.RemoveRecipients(mailItem, addresses.Select(a => a.Address).Except(request.RecipientEmailAddresses).ToList());
                }
                var response = helper.AttachmentsSendOp(request);
                if (response.HasRejectedItems)
                {
                    var dropped = request.Files.Where(f => response.RejectedFileTags.Contains(f.Filetag)).Select(f => f.HumanFileName)
                        .Concat(response.RejectedEmailAddresses).ToList();
                    MailItemHelper.FilterContent(request, response, mailItem, filesList, hashList);
                    ViewModelLocator.DialogService.ShowMessage(string.Format(AddinResource.RejectedItems, string.Join("\n", dropped)), false);
                }

                key = key ?? (request.HasEncryption() ? SendHelper.DeriveKey(passwordSettings.Password, request.Salt) : null);
                var sentFiles = helper.QueueUploads(request, response, files, key);

                var slot = response.DownloadSlots.First();
                mailItem.HTMLBody = SendHelper.InsertParagraph(mailItem.HTMLBody, string.Format(AddinResource.DownloadLinkText, slot.SlotURL));
                foreach (var attachment in hashList.Values.OfType<Attachment>())
                    attachment.Delete();
                // The keys of the pending recipients that the server took go with the slot to the local key uploader.
                var pending = pendingKeys?.Where(k => request.RecipientEmailAddresses.Contains(k.Recipient)).ToList();
                pending?.ForEach(k => k.SlotKey.DownloadSlotId = slot.Id);
                if (pending?.Count > 0 && !new PendingKeyStub().AddPendingKey(pending))
                    EventLog?.WriteEntry("The keys of the pending recipients could not be handed to the key uploader", EventLogEntryType.Warning);
                mailItem.SetSlotId(slot.Id);
                KeepSentFiles(mailItem, sentFiles);
                LastDownloadId = slot.Id;
                if (form.MyVM.TrackThisMessage)
                    mailItem.EnableTracking();
                else
                    mailItem.DisableTracking();
                if (ReAddAttachmentsAfterSent == 1)
                    SaveSentCopy(mailItem);
                return true;
            }
            finally
            {
                foreach (var attachment in hashList.Values.OfType<Attachment>())
                    Marshal.ReleaseComObject(attachment);
                if (attachments != null)
                    Marshal.ReleaseComObject(attachments);
            }
        }

        /// <summary>
        /// Asks the user for the mobile numbers of the recipients (those not skipped); null when the
        /// user cancels.
        /// </summary>
        private static IDictionary<string, string> AskMobileNumbers(IList<string> addresses)
        {
            using (var dialog = new PhoneNrEntryDialog(addresses))
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.MobileNumbers : null;
        }

        /// <summary>
        /// Keeps the list of sent files on the mail, where AttachmentsHelper.GetFileList reads it.
        /// </summary>
        private static void KeepSentFiles(MailItem mailItem, List<AttachmentsSendOpRequestFile> sentFiles)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops[AttachmentsHelper.SentFilesProperty] ?? uprops.Add(AttachmentsHelper.SentFilesProperty, OlUserPropertyType.olText);
                uprop.Value = JsonConvert.SerializeObject(sentFiles);
            }
            finally
            {
                if (uprop != null)
                    Marshal.ReleaseComObject(uprop);
                if (uprops != null)
                    Marshal.ReleaseComObject(uprops);
            }
        }

        /// <summary>
        /// A copy that looks like the sent mail and carries the sent files goes to Sent Items in place
        /// of the mail itself.
        /// </summary>
        private void SaveSentCopy(MailItem mailItem)
        {
            NameSpace nameSpace = null;
            MAPIFolder sentFolder = null;
            MailItem sentCopy = null;
            try
            {
                nameSpace = mailItem.Session;
                sentFolder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                sentCopy = mailItem.CreateSentCopy(sentFolder, EventLog);
                mailItem.DeleteAfterSubmit = sentCopy != null;
            }
            finally
            {
                if (sentCopy != null)
                    Marshal.ReleaseComObject(sentCopy);
                if (sentFolder != null)
                    Marshal.ReleaseComObject(sentFolder);
                if (nameSpace != null)
                    Marshal.ReleaseComObject(nameSpace);
            }
        }

        /// <summary>
        /// Registers the upload request and gives each recipient the link of its own slot: the mail
        /// goes to the first recipient, a copy of it to each other one.
        /// </summary>
        private bool SendWithRequest(MailItem mailItem, List<RecipientsModel> addresses, SendHelper helper, string message)
        {
            if (!ConfirmSend(mailItem, addresses, null, null))
                return false;

            var links = helper.RequestUploads(addresses, new RecipientsHelper(this, InternalDomains, EventLog).GetCurrentEmailAddress(),
                message, mailItem.Subject);
            string htmlBody = mailItem.HTMLBody;
            _sendingRequests = true;
            try
            {
                foreach (var link in links.Skip(1))
                {
                    MailItem copy = null;
                    try
                    {
                        copy = (MailItem)mailItem.Copy();
                        AddressTo(copy, link.Key, htmlBody, link.Value);
                        copy.Send();
                    }
                    finally
                    {
                        if (copy != null)
                            Marshal.ReleaseComObject(copy);
                    }
                }
            }
            finally
            {
                _sendingRequests = false;
            }
            AddressTo(mailItem, links.First().Key, htmlBody, links.First().Value);
            return true;
        }

        /// <summary>
        /// Makes the address the mail's only recipient and puts the upload link in its body.
        /// </summary>
        private static void AddressTo(MailItem mailItem, string address, string htmlBody, string link)
        {
            Recipients recipients = null;
            Recipient recipient = null;
            try
            {
                recipients = mailItem.Recipients;
                while (recipients.Count > 0)
                    recipients.Remove(1);
                recipient = recipients.Add(address);
                recipient.Resolve();
                mailItem.HTMLBody = SendHelper.InsertParagraph(htmlBody, string.Format(AddinResource.UploadLinkText, link));
            }
            finally
            {
                if (recipient != null)
                    Marshal.ReleaseComObject(recipient);
                if (recipients != null)
                    Marshal.ReleaseComObject(recipients);
            }
        }
    }
}
