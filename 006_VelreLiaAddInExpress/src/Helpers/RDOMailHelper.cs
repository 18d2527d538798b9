/*
 * Redemption (RDO) helpers that build a sent copy of a message and copy attachments and recipients
 * between items. CreateSentCopy creates a new item in Drafts and copies the source into it. It
 * then replaces the copy's attachments through CopyAttachments and sets read state, sent time and
 * sender fields. It saves the copy as sent, adds recipients through CopyRecipients, saves again
 * and moves it to the target folder. Failures are logged to the optional EventLog instead of
 * thrown, and the COM objects each helper holds are released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using VelreLia.AddIn.Express.Model;
using VelreLia.AddIn.Express.VM;
using VelreLia.Shared.Net.ModelAPI;
using Redemption;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class RDOMailHelper
    {
        /// <summary>
        /// The target folder is the folder argument, else the source item's parent folder, else the
        /// default Sent Items folder. Entries in sentFiles, when given, become extra attachments on
        /// the copy. Any exception is caught and logged, so the caller gets no error back.
        /// </summary>
        public static void CreateSentCopy(this RDOMail mailItem, RDOSession session,
            List<AttachmentsSendOpRequestFile> sentFiles, RDOFolder folder = null, EventLog eventLog = null)
        {
            RDOFolder parentFolder = null;
            RDOMail rdoMail = null;
            RDOFolder draftsFolder = null;
            RDOItems draftsItems = null;
            RDOAddressEntry entry = null;
            RDOAddressEntry onBehalfRecipient = null;
            try
            {
                draftsFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);
                parentFolder = mailItem.Parent as RDOFolder;
                if (folder == null)
                    folder = parentFolder;
                if (folder == null)
                    folder = session.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
                draftsItems = draftsFolder.Items;
                // The copy starts as a new item in the Drafts folder and leaves it only through
                // the final Move.
                rdoMail = draftsItems.Add();

                mailItem.CopyTo(rdoMail);

                if (rdoMail == null)
                    throw new NullReferenceException("MessageItem was not created");

                // CopyAttachments clears what CopyTo brought over, re-adds each source attachment
                // from a temporary file, then appends the sentFiles.
                CopyAttachments(mailItem, rdoMail, true, sentFiles, eventLog);

                rdoMail.UnRead = false;
                rdoMail.SentOn = DateTime.Now;
                // The sender is the source item's sender address. When that is blank, the
                // session's current user SMTP address is used instead, and a failure reading the
                // current user keeps the blank value.
                var sentEmail = (string)mailItem[MAPI.PropTags.PR_SENDER_EMAIL_ADDRESS];
                if (string.IsNullOrWhiteSpace(sentEmail))
                {
                    RDOAddressEntry currentUser = null;
                    try
                    {
                        currentUser = session.CurrentUser;
                        sentEmail = currentUser.SMTPAddress;
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        if (currentUser != null)
                            Marshal.ReleaseComObject(currentUser);
                    }
                }

                eventLog?.WriteEntry("Found sender address: " + sentEmail);
                entry = session.AddressBook.ResolveName(sentEmail);
                rdoMail.Sender = entry;
                try
                {
                    // The representing address of the source is used when present; otherwise the
                    // sender entry also becomes sent-on-behalf-of.
                    var sentOnBehalfOfAddress = (string)mailItem[MAPI.PropTags.PR_SENT_REPRESENTING_EMAIL_ADDRESS];
                    if (!string.IsNullOrWhiteSpace(sentOnBehalfOfAddress))
                    {
                        onBehalfRecipient = session.AddressBook.ResolveName(sentOnBehalfOfAddress);
                        rdoMail.SentOnBehalfOf = onBehalfRecipient;
                    }
                    else
                    {
                        rdoMail.SentOnBehalfOf = entry;
                    }
                }
                catch
                {
                    // If reading the representing address throws, the copy uses the sender entry.
                    // The source item's representing name is then set to the sender's name, and
                    // any failure there is ignored.
                    rdoMail.SentOnBehalfOf = entry;
                    try
                    {
                        mailItem[MAPI.PropTags.PR_SENT_REPRESENTING_NAME] = entry.Name;
                    }
                    catch
                    {
                        // ignore
                    }
                }
                
                // Only with AfasConnector on does the copy get a text user property
                // PCCUserProperty set to "true". A failure here is logged as an error and the copy
                // carries on.
                if (AddinModule.CurrentInstance.AfasConnector)
                {
                    RDOUserProperties props = null;
                    RDOUserProperty prop = null;
                    try
                    {
                        props = rdoMail.UserProperties;
                        prop = props.Add("PCCUserProperty", rdoUserPropertyType.olText, false, 1);
                        prop.Value = "true";
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry("AfasProperty not added die to an error:\n " + ex.Message + "\n\n " + ex.StackTrace, EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (null != prop)
                            Marshal.ReleaseComObject(prop);
                        if (null != props)
                            Marshal.ReleaseComObject(props);
                    }
                }


                // Saves with Sent set before the recipients are copied; recipients are added after
                // this save and saved with the unread reset before the move.
                rdoMail.Sent = true;
                rdoMail.Save();

                CopyRecipients(mailItem, rdoMail, true, eventLog);
                // reset Unread attribute that may have been reset be the adding of recipients
                rdoMail.UnRead = false;
                rdoMail.Save();

                // Move comes after both saves, so the item leaves Drafts only once recipients and
                // flags are stored.
                rdoMail.Move(folder);
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry("Error copying mail item: \n " + ex.Message);
            }
            finally
            {
                // The session passed in is released here too, so the caller should not count on
                // that reference after this call.
                if (rdoMail != null)
                    Marshal.ReleaseComObject(rdoMail);
                if (parentFolder != null)
                    Marshal.ReleaseComObject(parentFolder);
                if (onBehalfRecipient != null)
                    Marshal.ReleaseComObject(onBehalfRecipient);
                if (entry != null)
                    Marshal.ReleaseComObject(entry);
                if (draftsItems != null)
                    Marshal.ReleaseComObject(draftsItems);
                if (draftsFolder != null)
                    Marshal.ReleaseComObject(draftsFolder);
                if (session != null)
                    Marshal.ReleaseComObject(session);
            }
        }

        /// <summary>
        /// Copies each source attachment by saving it to a temporary file and adding that file to
        /// the destination with its type, position and display name. It then adds each sentFiles
        /// entry by its FileLocation. With clearBefore, existing destination attachments are
        /// removed first. A failure on one attachment is logged and skipped, and a failure outside
        /// the loops is logged and ends the copy.
        /// </summary>
        public static void CopyAttachments(RDOMail src, RDOMail dest, bool clearBefore = true,
            List<AttachmentsSendOpRequestFile> sentFiles = null, EventLog eventLog = null)
        {
            RDOAttachments srcAttachments = null;
            RDOAttachments destAttachments = null;
            try
            {
                srcAttachments = src.Attachments;
                destAttachments = dest.Attachments;

                if (clearBefore && destAttachments.Count > 0)
                    destAttachments.Clear();

                // COM collections are 1-based, so indexes run from Count down to 1.
                for (var i = srcAttachments.Count; i > 0; i--)
                {
                    RDOAttachment srcAttachment = null;
                    RDOAttachment destAttachment = null;
                    try
                    {
                        srcAttachment = srcAttachments[i];

                        // A name that GetTempFilePath rejects throws here, so that attachment is
                        // logged and skipped.
                        var tmpFile = GetTempFilePath(srcAttachment.FileName);
                        srcAttachment.SaveAsFile(tmpFile);
                        // Add attachment with different name for inline attachment
                        try
                        {
                            // Add takes only path, type, position and display name, so Hidden and
                            // ContentID are set from the source afterwards.
                            destAttachment = destAttachments.Add(tmpFile, srcAttachment.Type, srcAttachment.Position,
                                srcAttachment.DisplayName);
                            destAttachment.Hidden = srcAttachment.Hidden;
                            destAttachment.ContentID = srcAttachment.ContentID;
                        }
                        finally
                        {
                            // Once SaveAsFile has succeeded, the temporary file is deleted whether
                            // or not Add worked.
                            File.Delete(tmpFile);
                        }

                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry("Error copying attachments: \n " + ex.Message);
                    }
                    finally
                    {
                        if (null != srcAttachment)
                            Marshal.ReleaseComObject(srcAttachment);

                        if (null != destAttachment)
                            Marshal.ReleaseComObject(destAttachment);
                    }
                }

                // Without sentFiles the method ends after the copied attachments.
                if (sentFiles == null)
                    return;
                foreach (var file in sentFiles)
                {
                    RDOAttachment attachment = null;
                    try
                    {
                        attachment = destAttachments.Add(file.FileLocation);

                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry("Error adding attachment: \n " + ex.Message);
                    }
                    finally
                    {
                        if (null != attachment)
                            Marshal.ReleaseComObject(attachment);
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry("Error copying attachments: \n " + ex.Message);
            }
            finally
            {
                if (null != srcAttachments)
                    Marshal.ReleaseComObject(srcAttachments);

                if (null != destAttachments)
                    Marshal.ReleaseComObject(destAttachments);
            }
        }

        /// <summary>
        /// Builds a path in the user temp folder from only the file-name part of the name, so any
        /// directory parts are dropped. The result must lie under the temp folder and be longer
        /// than it. For example, "report.pdf" gives the temp folder plus "report.pdf". A null or
        /// empty name gives the temp folder itself and throws an IOException.
        /// </summary>
        private static string GetTempFilePath(string fileName)
        {
            var tempPath = Path.GetFullPath(Path.GetTempPath());
            var fullPath = Path.GetFullPath(Path.Combine(tempPath, Path.GetFileName(fileName ?? string.Empty)));
            if (!fullPath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= tempPath.Length)
                throw new IOException("Invalid attachment file name: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Adds each source recipient to the destination by its SMTP address, copies its type and
        /// resolves it. With clearBefore, existing destination recipients are removed first. A
        /// failed recipient is logged as a warning and skipped, and a failure getting either
        /// collection is logged and ends the copy.
        /// </summary>
        public static void CopyRecipients(RDOMail src, RDOMail dest, bool clearBefore = true, EventLog eventLog = null)
        {
            RDORecipients srcRecipients = null;
            RDORecipients destRecipients = null;
            try
            {
                srcRecipients = src.Recipients;
                destRecipients = dest.Recipients;

                if (clearBefore && destRecipients.Count > 0)
                    destRecipients.Clear();

                for (var i = srcRecipients.Count; i > 0; i--)
                {
                    RDORecipient srcRec = null;
                    RDORecipient destRec = null;
                    try
                    {
                        srcRec = srcRecipients[i];

                        // Only the SMTP address is carried over; the destination recipient is
                        // rebuilt from it by Resolve.
                        var address = srcRec.SMTPAddress;

                        destRec = destRecipients.Add(address);
                        destRec.Type = srcRec.Type;
                        destRec.Resolve();
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry("Error copying single recipient: \n " + ex.Message,
                            EventLogEntryType.Warning);
                    }
                    finally
                    {
                        if (null != srcRec)
                            Marshal.ReleaseComObject(srcRec);

                        if (null != destRec)
                            Marshal.ReleaseComObject(destRec);
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry("Error copying recipients: \n " + ex.Message);
            }
            finally
            {
                if (null != srcRecipients)
                    Marshal.ReleaseComObject(srcRecipients);

                if (null != destRecipients)
                    Marshal.ReleaseComObject(destRecipients);
            }
        }
    }
}
