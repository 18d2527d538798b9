/*
 * Builds and inspects Outlook mail items through the Outlook COM interop and raw MAPI property
 * tags. CreateSentCopy is the main path. It makes a fresh item, marks it with a submit time and
 * sender fields from an account, and then applies the copy helpers in a fixed order: named
 * properties, MAPI properties, reflected object properties, user properties, recipients,
 * attachments. Finally it moves the result into a folder. The other helpers read or write single
 * user properties, sizes, stores and ownership, and FilterContent prunes rejected recipients and
 * files from a request and from the item. Most methods release the COM objects they fetch in
 * finally blocks and log failures to an optional EventLog rather than throwing.
 */
using AddinExpress.MSO;
using VelreLia.AddIn.Express.Model;
using static VelreLia.AddIn.Express.Model.MAPI;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Shared.Net.ModelAPI;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class MailItemHelper
    {
        /// <summary>
        /// Returns a new item in folder that carries the source's content and looks sent, or null
        /// if any step outside the per-step catches throws. The sender fields written here are set
        /// before CopyMapiProperties runs, so any of them that the source also holds and
        /// ExcludedPropTags does not list are overwritten by the source's values. The source item
        /// itself is only saved and read, never moved.
        /// </summary>
        public static MailItem CreateSentCopy(this MailItem mailItem, MAPIFolder folder = null, EventLog eventLog = null)
        {
            NameSpace nameSpace = null;
            Account account = null;
            Accounts accounts = null;
            MAPIFolder sfolder = null;
            MailItem sendItem = null;
            PropertyAccessor sAcs = null;
            try
            {
                // The source is saved first so the property, recipient and attachment reads below
                // see its committed state.
                mailItem.Save();
                nameSpace = mailItem.Session;
                // Target folder resolution, in order: the folder argument, then the source's
                // parent folder, then the default Sent Mail folder. For example, a draft in Drafts
                // with no folder argument ends up in Drafts, not in Sent Mail.
                sfolder = mailItem.Parent as MAPIFolder;
                if (folder == null)
                    folder = sfolder;
                if (folder == null)
                    folder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                // Add sent mail properties
                sendItem = AddinModule.CurrentInstance.OutlookApp.CreateItem(OlItemType.olMailItem) as MailItem;
                if (sendItem == null)
                    throw new NullReferenceException("MessageItem was not created");
                account = mailItem.SendUsingAccount;
                // Without a SendUsingAccount the first account of the session is used, since
                // Outlook collections are indexed from 1.
                if (account == null)
                {
                    accounts = nameSpace.Accounts;
                    account = accounts[1];
                }
                sAcs = sendItem.PropertyAccessor;
                // PR_MESSAGE_FLAGS is in ExcludedPropTags, so the value written here survives
                // CopyMapiProperties. The submit time is the current UTC time, not the source's.
                TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_MESSAGE_FLAGS), 1, eventLog);
                TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_CLIENT_SUBMIT_TIME), DateTime.UtcNow, eventLog);
                sendItem.Save();
                if (account != null)
                {
                    // Address type is "EX" for an Exchange account and "SMTP" for any other type.
                    // Each set goes through TrySetProperty, so one rejected tag only logs a
                    // warning and the rest still run.
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENDER_NAME_W), account.GetDisplayUserName(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_CREATOR_SIMPLE_DISP_NAME), account.GetDisplayUserName(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENDER_SIMPLE_DISP_NAME), account.GetDisplayUserName(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_ENTRYID), account.GetAccountEntryId(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_NAME_W), account.GetDisplayUserName(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_SIMPLE_DISP_NAME), account.GetDisplayUserName(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENDER_ENTRYID), account.GetAccountEntryId(), eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENDER_EMAIL_ADDRESS_W), account.SmtpAddress, eventLog);
                    TrySetProperty(sAcs, MAPIHelper.SchemaName(PropTags.PR_SENDER_ADDRTYPE_W),
                        account.AccountType == OlAccountType.olExchange ? "EX" : "SMTP", eventLog);
                }
                // The new item's user properties are not cleared before the copy, so the property
                // added here stays.
                sendItem.AddAfasProperty(eventLog);
                // CopyAlureProperties, CopyDMS4LProperties and CopyMapiProperties each call
                // dest.Save themselves. CopyObjectProperties does not save, so later saves or the
                // Move persist its changes.
                CopyAlureProperties(mailItem, sendItem, eventLog);
                CopyDMS4LProperties(mailItem, sendItem, eventLog);
                CopyMapiProperties(mailItem, sendItem, eventLog);
                // Reflection copies every public readable and writable property of the MailItem
                // interface chain, silently skipping any the source or destination rejects.
                CopyObjectProperties(mailItem, sendItem, typeof(MailItem));
                CopyUserProperties(mailItem, sendItem, cleanBefore: false, eventLog: eventLog);
                // clearBefore keeps its default of true, so the new item's recipients are replaced
                // by the source's SMTP addresses.
                CopyRecipients(mailItem, sendItem, eventLog: eventLog);
                var sentFiles = AttachmentsHelper.GetFileList(mailItem, false);
                // clearBefore is true here too; after the source's own attachments, the files from
                // GetFileList are appended by value.
                CopyAttachments(mailItem, sendItem, sentFiles: sentFiles, eventLog: eventLog);
                sendItem.UnRead = false;
                // Move returns the moved item as a separate object; sendItem is released in
                // finally, and releasing the returned item is left to the caller.
                return sendItem.Move(folder) as MailItem;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the steps above ends here: the message is logged and
                // null is returned.
                eventLog?.WriteEntry($"Error copying mail item: \n {ex.Message}");
                return null;
            }
            finally
            {
                // Only objects this method fetched are released; the folder argument and the
                // returned item are not.
                if (sAcs != null)
                    Marshal.ReleaseComObject(sAcs);
                if (sendItem != null)
                    Marshal.ReleaseComObject(sendItem);
                if (sfolder != null)
                    Marshal.ReleaseComObject(sfolder);
                if (nameSpace != null)
                    Marshal.ReleaseComObject(nameSpace);
                if (accounts != null)
                    Marshal.ReleaseComObject(accounts);
                if (account != null)
                    Marshal.ReleaseComObject(account);
            }
        }
        /// <summary>
        /// Source tags whose presence tells CopyMapiProperties that sent-representing data was
        /// copied, so it does not fill those fields from an account.
        /// </summary>
        static readonly PropTags[] RepresentingPropTags = { PropTags.PR_SENT_REPRESENTING_ENTRYID, PropTags.PR_SENT_REPRESENTING_NAME_W, PropTags.PR_SENT_REPRESENTING_SIMPLE_DISP_NAME };
        /// <summary>
        /// Tags that CopyMapiProperties never copies. These are identity keys, store and parent
        /// links, sizes, access and change-tracking values, recipient and attachment tables, and
        /// display strings computed from recipients or subject. PR_MESSAGE_FLAGS is listed so the
        /// flag set in CreateSentCopy is kept. PR_SUBJECT itself is not listed.
        /// </summary>
        static readonly PropTags[] ExcludedPropTags = {
            PropTags.PR_ENTRYID,
                    PropTags.PR_ACCESS,
                    PropTags.PR_ACCESS_LEVEL,
                    PropTags.PR_CREATION_TIME,
                    PropTags.PR_HASATTACH,
                    PropTags.PR_LAST_MODIFICATION_TIME,
                    PropTags.PR_LAST_MODIFIER_ENTRYID,
                    PropTags.PR_LAST_MODIFIER_NAME,
                    PropTags.PR_CREATOR_NAME,
                    PropTags.PR_MESSAGE_SIZE,
                    PropTags.PR_MESSAGE_FLAGS,
                    PropTags.PR_OBJECT_TYPE,
                    PropTags.PR_PARENT_ENTRYID,
                    PropTags.PR_RECORD_KEY,
                    PropTags.PR_SEARCH_KEY,
                    PropTags.PR_STORE_ENTRYID,
                    PropTags.PR_STORE_RECORD_KEY,
                    PropTags.PR_STORE_SUPPORT_MASK,
                    PropTags.PR_SUBJECT_PREFIX,
                    PropTags.PR_NORMALIZED_SUBJECT,
                    PropTags.PR_MAPPING_SIGNATURE,
                    PropTags.PR_DISPLAY_TO,
                    PropTags.PR_DISPLAY_CC,
                    PropTags.PR_DISPLAY_BCC,
                    PropTags.PR_HAS_NAMED_PROPERTIES,
                    PropTags.PR_SOURCE_KEY,
                    PropTags.PR_CHANGE_KEY,
                    PropTags.PR_PREDECESSOR_CHANGE_LIST,
                    PropTags.PR_MDB_PROVIDER,
                    PropTags.PR_REPLICA_VERSION,
                    PropTags.PR_REPLICA_SERVER,
                    PropTags.PR_INSTANCE_KEY,
                    PropTags.PR_LONGTERM_ENTRYID_FROM_TABLE,
                    PropTags.PR_ATTACH_SIZE,
                    PropTags.PR_MESSAGE_RECIPIENTS,
                    PropTags.PR_MESSAGE_ATTACHMENTS,
                    PropTags.PR_INTERNET_CONTENT,
                    PropTags.PR_ICS_CHANGE_KEY,
                    PropTags.PR_LOCAL_COMMIT_TIME,
                    PropTags.PR_URL_COMP_NAME,
                    PropTags.PR_OU1,
                    PropTags.PR_CREATOR_ENTRYID,
                    PropTags.PR_LAST_MODIFIER_NAME_W,
                    PropTags.PR_CREATOR_NAME_W,
                    PropTags.PR_SUBJECT_PREFIX_W,
                    PropTags.PR_NORMALIZED_SUBJECT_W,
                    PropTags.PR_DISPLAY_TO_W,
                    PropTags.PR_DISPLAY_CC_W,
                    PropTags.PR_DISPLAY_BCC_W,
                    PropTags.PR_REPLICA_SERVER_W,
                    PropTags.PR_URL_NAME_W,
                    PropTags.PR_URL_COMP_NAME_W
        };
        /// <summary>
        /// Sets one property by schema name and turns any failure into a warning log entry, so
        /// callers can set a batch without one bad value stopping the rest.
        /// </summary>
        private static void TrySetProperty(PropertyAccessor accessor, string propTag, object value, EventLog eventLog = null)
        {
            try
            {
                accessor.SetProperty(propTag, value);
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Could not copy property: \n{propTag} \n {ex.Message}", EventLogEntryType.Warning);
            }
        }
        /// <summary>
        /// Copies each property of the source's MAPI object that ExcludedPropTags does not list,
        /// swallowing per-property failures. If the source had no sent-representing tags, it then
        /// fills them from the source's account (or the session's first account) and saves dest.
        /// Outer failures are logged, not thrown.
        /// </summary>
        private static void CopyMapiProperties(_MailItem src, _MailItem dest, EventLog eventLog = null)
        {
            NameSpace nameSpace = null;
            Account account = null;
            Accounts accounts = null;
            MAPI.IMAPIProp imapiSrc = null;
            PropTags[] pta = null;
            PropertyAccessor psa = null;
            PropertyAccessor pda = null;
            bool representingExcluded = false;
            try
            {
                // The raw MAPI object is used only to enumerate the tags present on the source;
                // values are read and written through the PropertyAccessors.
                imapiSrc = src.MAPIOBJECT as MAPI.IMAPIProp;
                psa = src.PropertyAccessor;
                pda = dest.PropertyAccessor;
                pta = MAPI.GetPropList(imapiSrc, true);
                // Walks the tag list from the last entry to the first, so tags are applied in
                // reverse of the order GetPropList returned them.
                for (int c = pta.Length; c > 0; c--)
                {
                    PropTags p = pta[c - 1];
                    if (!ExcludedPropTags.Contains(p))
                    {
                        try
                        {
                            var prop = MAPIHelper.SchemaName(p);
                            var val = psa.GetProperty(prop);
                            // The flag is raised once the read succeeds, even if the following
                            // SetProperty fails. A source with any one of the three representing
                            // tags therefore skips the account fallback.
                            if (RepresentingPropTags.Contains(p))
                                representingExcluded = true;
                            pda.SetProperty(prop, val);
                        }
                        catch { }
                    }
                }
                // Returning here also skips dest.Save, so when representing tags were copied the
                // destination is left unsaved by this method.
                if (representingExcluded)
                    return;
                account = src.SendUsingAccount;
                if (account == null)
                {
                    nameSpace = src.Session;
                    accounts = nameSpace.Accounts;
                    account = accounts[1];
                }
                // Only the three representing fields are filled from the account; the sender
                // fields are not touched in this branch.
                TrySetProperty(pda, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_ENTRYID), account.GetAccountEntryId(), eventLog);
                TrySetProperty(pda, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_NAME_W), account.GetDisplayUserName(), eventLog);
                TrySetProperty(pda, MAPIHelper.SchemaName(PropTags.PR_SENT_REPRESENTING_SIMPLE_DISP_NAME), account.GetDisplayUserName(), eventLog);
                dest.Save();
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying mail properties: \n {ex.Message}");
            }
            finally
            {
                if (imapiSrc != null)
                    Marshal.ReleaseComObject(imapiSrc);
                // GetPropList yields a managed array, so the IsComObject check keeps
                // ReleaseComObject from being called on a non-COM value.
                if ((pta != null) && Marshal.IsComObject(pta))
                    Marshal.ReleaseComObject(pta);
                if (psa != null)
                    Marshal.ReleaseComObject(psa);
                if (pda != null)
                    Marshal.ReleaseComObject(pda);
                if (account != null)
                    Marshal.ReleaseComObject(account);
                if (accounts != null)
                    Marshal.ReleaseComObject(accounts);
                if (nameSpace != null)
                    Marshal.ReleaseComObject(nameSpace);
            }
        }
        /// <summary>
        /// Copies property values by reflection from src to dest, starting at type and walking its
        /// interfaces and base types. Properties that cannot be both read and written are skipped,
        /// and any exception from a get or set is ignored.
        /// </summary>
        private static void CopyObjectProperties(
            object src, object dest,
            Type type, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public)
        {
            while (type != null)
            {
                foreach (PropertyInfo prop in type.GetProperties(bindingAttr))
                {
                    if (prop.CanRead && prop.CanWrite)
                    {
                        try
                        {
                            var value = prop.GetValue(src, null);
                            prop.SetValue(dest, value);
                        }
                        catch { }

                    }
                }
                // For an interface type, GetProperties returns only the members it declares
                // itself, so inherited interfaces are visited explicitly; for MailItem this
                // reaches the members declared on _MailItem.
                foreach (var i in type.GetInterfaces())
                {
                    CopyObjectProperties(src, dest, i, bindingAttr);
                }
                // An interface's BaseType is null, so for interface types the loop ends after one
                // pass plus the recursion above.
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Copies one fixed named property from src to dest and saves dest. There is no
        /// per-property try, so if the source lacks it the read throws, the error is logged, and
        /// dest.Save is skipped.
        /// </summary>
        public static void CopyAlureProperties(MailItem src, MailItem dest, EventLog eventLog = null)
        {
            PropertyAccessor psa = null;
            PropertyAccessor pda = null;
            try
            {
                psa = src.PropertyAccessor;
                pda = dest.PropertyAccessor;
                string[] alureProps = {
                    @"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/AlureArchiveren/0x0000000B",
                };
                for (int p = 0; p < alureProps.Length; p++)
                {
                    var val = psa.GetProperty(alureProps[p]);
                    pda.SetProperty(alureProps[p], val);
                }
                dest.Save();
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying Alure prop: \n {ex.Message}");
            }
            finally
            {
                if (psa != null)
                    Marshal.ReleaseComObject(psa);
                if (pda != null)
                    Marshal.ReleaseComObject(pda);
            }
        }

        /// <summary>
        /// Copies a fixed list of named string properties. Each property is wrapped in its own try,
        /// so a missing or null one is skipped and the rest still copy. dest is saved once after
        /// the loop.
        /// </summary>
        public static void CopyDMS4LProperties(MailItem src, MailItem dest, EventLog eventLog = null)
        {
            PropertyAccessor psa = null;
            PropertyAccessor pda = null;
            try
            {
                psa = src.PropertyAccessor;
                pda = dest.PropertyAccessor;
                string[] dms4LProps = {
                    @"http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/x-dms-ami/0x0000001F", // ArchiveMessageId UserproertySchemas.AMI
                    @"http://schemas.microsoft.com/mapi/string/{87A3A9C2-4502-43B5-916A-67C630B0E1EC}/epona.emailfiler.targetFolder/0x0000001F", // TargetFolder UserproertySchemas.TargetFolder
                    @"http://schemas.microsoft.com/mapi/string/{87A3A9C2-4502-43B5-916A-67C630B0E1EC}/epona.emailfiler.machineID/0x0000001F", // TargetID UserproertySchemas.TargetID
                    @"http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/x-dms-timestamp/0x0000001F", //TimeStamp UserproertySchemas.TimeStamp
                    @"http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/x-dms-data/0x0000001F", // ArchiveFileId UserproertySchemas.DMSData
                };
                for (int p = 0; p < dms4LProps.Length; p++)
                {
                    try
                    {
                        var val = psa.GetProperty(dms4LProps[p]);
                        // A null value is not written, so an existing value on dest stays instead
                        // of being cleared.
                        if (val == null)
                            continue;
                        pda.SetProperty(dms4LProps[p], val);
                    }
                    catch { }
                }
                dest.Save();
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying DMS4L prop: \n {ex.Message}");
            }
            finally
            {
                if (psa != null)
                    Marshal.ReleaseComObject(psa);
                if (pda != null)
                    Marshal.ReleaseComObject(pda);
            }
        }
        /// <summary>
        /// Copies user properties by name from src to dest. An existing property on dest is
        /// overwritten in place; if that fails it is deleted and recreated with the source's type,
        /// formulas and value. With cleanBefore true, every dest property is removed first.
        /// </summary>
        public static void CopyUserProperties(MailItem src, MailItem dest, bool cleanBefore = true, EventLog eventLog = null)
        {
            UserProperties uprops = null;
            UserProperties ndest = null;
            try
            {
                uprops = src.UserProperties;
                ndest = dest.UserProperties;
                if (cleanBefore)
                {
                    // Removing index 1 until Count is 0 empties the collection without the index
                    // shifting that a forward loop over indices would hit.
                    while (ndest.Count > 0)
                        ndest.Remove(1);
                }
                // Source properties are read from the highest index down to 1.
                for (int c = uprops.Count; c > 0; c--)
                {
                    UserProperty up = null;
                    UserProperty nup = null;
                    try
                    {
                        up = uprops[c];
                        // The continue after a successful overwrite still runs the finally below,
                        // so both up and nup are released.
                        nup = ndest.Find(up.Name);
                        if (nup != null)
                        {
                            try
                            {
                                nup.Value = up.Value;
                                continue;
                            }
                            catch
                            {
                                // An overwrite that throws, for example on a type mismatch,
                                // deletes the existing property so the Add below recreates it with
                                // the source's type.
                                nup.Delete();
                            }
                        }
                        try
                        {
                            // The third argument false adds the property to this item only.
                            nup = ndest.Add(up.Name, up.Type, false);
                            nup.ValidationFormula = up.ValidationFormula;
                            nup.ValidationText = up.ValidationText;
                            nup.Formula = up.Formula;
                            nup.Value = up.Value;
                        }
                        catch (Exception ex)
                        {
                            eventLog?.WriteEntry($"Error copying user properties: \n {ex.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry($"Error copying user props: \n {ex.Message}");
                    }
                    finally
                    {
                        if (up != null)
                            Marshal.ReleaseComObject(up);
                        if (nup != null)
                            Marshal.ReleaseComObject(nup);
                    }
                }

            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying user prop: \n {ex.Message}");
            }
            finally
            {
                if (uprops != null)
                    Marshal.ReleaseComObject(uprops);
                if (ndest != null)
                    Marshal.ReleaseComObject(ndest);
            }
        }
        /// <summary>
        /// Rebuilds dest's recipients from src by SMTP address and recipient type, then resolves
        /// each one. A recipient that fails, for example one whose PR_SMTP_ADDRESS_W cannot be
        /// read, is logged as a warning and skipped.
        /// </summary>
        public static void CopyRecipients(MailItem src, MailItem dest, bool clearBefore = true, EventLog eventLog = null)
        {
            Recipients srcRecipients = null;
            Recipients destRecipients = null;
            try
            {
                srcRecipients = src.Recipients;
                destRecipients = dest.Recipients;
                if (clearBefore)
                {
                    while (destRecipients.Count > 0)
                        destRecipients.Remove(1);
                }
                // Source recipients are read from last to first and each is appended, so source
                // order A, B, C becomes C, B, A on dest.
                for (int c = srcRecipients.Count; c > 0; c--)
                {
                    Recipient r = null;
                    Recipient newR = null;
                    PropertyAccessor p = null;
                    try
                    {
                        r = srcRecipients[c];
                        p = r.PropertyAccessor;
                        // The recipient is re-added by its SMTP address, not its display name or
                        // entry ID, so the address type on dest comes from whatever Resolve finds.
                        string email = (string)p.GetProperty(MAPIHelper.SchemaName(PropTags.PR_SMTP_ADDRESS_W));
                        newR = destRecipients.Add(email);
                        // Type keeps the To, Cc or Bcc role of the source recipient.
                        newR.Type = r.Type;
                        newR.Resolve();
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry($"Error copying single recipient: \n {ex.Message}", EventLogEntryType.Warning);
                    }
                    finally
                    {
                        if (p != null)
                            Marshal.ReleaseComObject(p);
                        if (r != null)
                            Marshal.ReleaseComObject(r);
                        if (newR != null)
                            Marshal.ReleaseComObject(newR);
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying recipients: \n {ex.Message}");
            }
            finally
            {
                if (srcRecipients != null)
                    Marshal.ReleaseComObject(srcRecipients);
                if (destRecipients != null)
                    Marshal.ReleaseComObject(destRecipients);
            }
        }


        /// <summary>
        /// Copies src's attachments to dest through temporary files, keeping each one's type,
        /// position, display name, hidden flag and content ID. It then appends each file in
        /// sentFiles by value. With clearBefore true, dest's existing attachments are removed
        /// first. Per-attachment failures are logged and the loop continues.
        /// </summary>
        public static void CopyAttachments(MailItem src, MailItem dest, bool clearBefore = true, List<AttachmentsSendOpRequestFile> sentFiles = null, EventLog eventLog = null)
        {
            Attachments sa = null;
            Attachments da = null;
            try
            {
                sa = src.Attachments;
                da = dest.Attachments;
                if (clearBefore)
                {
                    while (da.Count > 0)
                        da.Remove(1);
                }
                for (int c = sa.Count; c > 0; c--)
                {
                    Attachment sA = null;
                    Attachment dA = null;
                    PropertyAccessor psa = null;
                    PropertyAccessor pda = null;
                    try
                    {
                        // Source attachments are read from last to first, so dest receives them in
                        // reverse index order.
                        sA = sa[c];
                        // https://mapi.dev/?s=Messaging+Building+Blocks/Constants/PR_ATTACHMENT_HIDDEN
                        // https://mapi.dev/?s=Messaging+Building+Blocks/Constants/PR_ATTACH_CONTENT_ID_W
                        string filePath = sA.SaveAsTempFile();
                        try
                        {
                            // Position and DisplayName are passed through so the copy appears in
                            // the same place under the same name.
                            dA = da.Add(filePath, sA.Type, sA.Position, sA.DisplayName);
                            psa = sA.PropertyAccessor;
                            pda = dA.PropertyAccessor;
                            // The hidden flag and content ID are carried over because HTML bodies
                            // refer to inline images by content ID.
                            object ch = psa.GetProperty(MAPIHelper.SchemaName(PropTags.PR_ATTACHMENT_HIDDEN));
                            object id = psa.GetProperty(MAPIHelper.SchemaName(PropTags.PR_ATTACH_CONTENT_ID_W));
                            pda.SetProperty(MAPIHelper.SchemaName(PropTags.PR_ATTACHMENT_HIDDEN), ch);
                            pda.SetProperty(MAPIHelper.SchemaName(PropTags.PR_ATTACH_CONTENT_ID_W), id);
                        }
                        finally
                        {
                            // The temporary file is deleted whether or not the Add and property
                            // copy succeed; a failure in either still reaches the outer catch and
                            // is logged.
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry($"Error copying attachments: \n {ex.Message}");
                    }
                    finally
                    {
                        if (psa != null)
                            Marshal.ReleaseComObject(psa);
                        if (pda != null)
                            Marshal.ReleaseComObject(pda);
                        if (sA != null)
                            Marshal.ReleaseComObject(sA);
                        if (dA != null)
                            Marshal.ReleaseComObject(dA);
                    }
                }

                // With no sentFiles the method ends after copying the source's attachments.
                if (sentFiles == null)
                    return;
                foreach (var file in sentFiles)
                {
                    Attachment dA = null;
                    try
                    {
                        // Each file is attached by value from its FileLocation; a failure only
                        // logs and moves on to the next file.
                        dA = da.Add(file.FileLocation, OlAttachmentType.olByValue);
                    }
                    catch (Exception ex)
                    {
                        eventLog?.WriteEntry($"Error adding attachment: \n {ex.Message}");
                    }
                    finally
                    {
                        if (dA != null)
                            Marshal.ReleaseComObject(dA);
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Error copying attachments: \n {ex.Message}");
            }
            finally
            {
                if (sa != null)
                    Marshal.ReleaseComObject(sa);
                if (da != null)
                    Marshal.ReleaseComObject(da);
            }
        }

        /// <summary>
        /// For an entry of type "EX" the primary SMTP address comes from its Exchange user; for any
        /// other type the entry's Address is returned as is. A null entry throws at the Type check.
        /// </summary>
        public static string GetSmtpEmailAddress(AddressEntry entry)
        {
            string smtpAddress;

            // If the AddressEntry represents an Outlook user,
            // return the primary SMTP address

            if (entry.Type == "EX")
            {
                smtpAddress = GetSmtpAddressViaOutlookObjectModel(entry);
            }
            else
            {
                smtpAddress = entry.Address;
            }
            return smtpAddress;
        }

        private static string GetSmtpAddressViaOutlookObjectModel(AddressEntry entry)
        {
            // Use the Outlook object model to return a primary SMTP e-mail address
            // if the AddressEntry represents an Outlook user

            if (entry != null)
            {
                // GetExchangeUser and PrimarySmtpAddress are called late-bound through
                // InvokeMember instead of through the typed interop members.
                object exchangeUser = entry.GetType().InvokeMember(
                                                          "GetExchangeUser",
                                                          BindingFlags.InvokeMethod,
                                                          null,
                                                          entry,
                                                          null);
                if (exchangeUser != null)
                {
                    try
                    {
                        string smtpAddress = exchangeUser.GetType().InvokeMember(
                                                                    "PrimarySmtpAddress",
                                                                    BindingFlags.GetProperty,
                                                                    null,
                                                                    exchangeUser,
                                                                    null).ToString();
                        return smtpAddress;
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(exchangeUser);
                    }
                }
            }
            // An entry with no Exchange user yields an empty string rather than null.
            return String.Empty;
        }

        /// <summary>
        /// Saves the item and logs instead of throwing. Both the attempt and a failure, with its
        /// stack trace at Error level, are logged under identifier, or under the fixed text when
        /// identifier is null.
        /// </summary>
        public static void SaveSafe(this MailItem mailItem, EventLog eventLog = null, string identifier = null)
        {
            const string UNKNOWN_USER_TEXT = "DON'T KNOW";
            try
            {
                eventLog?.WriteEntry($"Trying to save mailItem at: {identifier ?? UNKNOWN_USER_TEXT}");
                mailItem.Save();
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Failed to save mailItem at: {identifier ?? UNKNOWN_USER_TEXT} \n {ex.StackTrace}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sums the Size of every attachment. An embedded item that reports a size of 0 is measured
        /// by saving it to disk instead. For example, a 1000-byte file and an embedded item with
        /// Size 0 whose save fails give 1000 + 1 = 1001. The body of the mail is not counted.
        /// </summary>
        public static long GetTotalAttachmentsSize(this MailItem mailItem, EventLog eventLog = null)
        {
            // Computes the aproximate size of the mail item + attachmets
            long total = 0;
            Attachments attachments = null;
            try
            {
                attachments = mailItem.Attachments;
                // Attachments are 1-based, so the loop runs from 1 to Count inclusive.
                for (int c = 1; c <= attachments.Count; ++c)
                {
                    Attachment attachment = null;
                    try
                    {
                        attachment = attachments[c];
                        if (attachment != null)
                        {
                            if (attachment.Type == OlAttachmentType.olEmbeddeditem)
                            {
                                // TryGetAttachSize returns 1 when saving fails, so a failed
                                // measure still adds 1 byte rather than 0.
                                total += attachment.Size == 0 ? TryGetAttachSize(attachment) : attachment.Size;
                            }
                            else
                            {
                                total += attachment.Size;
                            }
                            // The attachment is released here, and the finally block releases it
                            // only when this line was not reached.
                            Marshal.ReleaseComObject(attachment);
                            attachment = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure on one attachment is logged and its size is left out; the loop
                        // goes on with the next one.
                        eventLog?.WriteEntry(ex.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (attachment != null)
                        {
                            Marshal.ReleaseComObject(attachment);
                        }
                    }
                }

                return total;
            }
            catch
            {
                // A failure outside the loop returns whatever total was reached so far, not an
                // error value.
                return total;
            }
            finally
            {
                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                }
            }
        }

        /// <summary>
        /// Measures an attachment by saving it to a fresh temporary file and reading the file's
        /// length. Any failure returns 1, and the file is deleted in every case where one was
        /// created.
        /// </summary>
        private static long TryGetAttachSize(Attachment attachment)
        {
            string tempFile = null;
            try
            {
                // GetTempFileName creates an empty file, which SaveAsFile then overwrites. If
                // GetTempFileName itself throws, tempFile stays null and nothing is deleted.
                tempFile = Path.GetTempFileName();
                attachment.SaveAsFile(tempFile);
                FileInfo fileInfo = new FileInfo(tempFile);
                return fileInfo.Length;
            }
            catch
            {
                return 1;
            }
            finally
            {
                if (tempFile != null)
                    File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Sets the yes/no user property "TrackedEmail" to true, reusing an existing one or adding
        /// it. The item is not saved here, so the change persists only when the caller saves.
        /// Errors go to the add-in's event log.
        /// </summary>
        public static void EnableTracking(this MailItem mailItem)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops["TrackedEmail"] ?? uprops.Add("TrackedEmail", OlUserPropertyType.olYesNo);
                uprop.Value = true;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error Enabling tracking: \n {ex.Message}", EventLogEntryType.Error);
            }
            finally
            {
                if (uprop != null)
                {
                    Marshal.ReleaseComObject(uprop);
                }
                if (uprops != null)
                {
                    Marshal.ReleaseComObject(uprops);
                }
            }
        }

        /// <summary>
        /// Turns off delivery and read receipts, then sets "TrackedEmail" to false, creating it if
        /// missing. The two steps are in separate try blocks, so a failure in the first does not
        /// stop the second. The item is not saved here.
        /// </summary>
        public static void DisableTracking(this MailItem mailItem)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;

            // Note: This doesn't seem to have any significance to tracking
            // This is set by the client on non exchange accounts so is recorded in sentitems
            try
            {
                mailItem.OriginatorDeliveryReportRequested = false;
                mailItem.ReadReceiptRequested = false;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error Disabling tracking: \n {ex.Message}", EventLogEntryType.Error);
            }

            // Note: this property shows up in mail items sent to the server after outlook exists
            // if two outlooks are running at the same item, these may both be trying to send mail once.
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops["TrackedEmail"] ?? uprops.Add("TrackedEmail", OlUserPropertyType.olYesNo);
                uprop.Value = false;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error Disabling tracking: \n {ex.Message}", EventLogEntryType.Error);
            }
            finally
            {
                if (uprop != null)
                {
                    Marshal.ReleaseComObject(uprop);
                }
                if (uprops != null)
                {
                    Marshal.ReleaseComObject(uprops);
                }
            }
        }

        /// <summary>
        /// Returns true only when "TrackedEmail" exists and holds true. A missing property gives
        /// uprop null and so false, and any exception is logged and also returns false.
        /// </summary>
        public static bool IsTracked(this MailItem mailItem)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops["TrackedEmail"];
                // The cast to bool? with the comparison to true maps a null property or a null
                // value to false.
                return (bool?)uprop?.Value == true;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error getting slot id: \n {ex.Message}", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (uprop != null)
                {
                    Marshal.ReleaseComObject(uprop);
                }
                if (uprops != null)
                {
                    Marshal.ReleaseComObject(uprops);
                }
            }
        }

        /// <summary>
        /// Adds a text user property "DownloadSlotId" holding the GUID in its default hyphenated
        /// form. The item is saved only when autoSave is true; before that save a fixed entry is
        /// written to the add-in's event log.
        /// </summary>
        public static void SetSlotId(this MailItem mailItem, Guid slotId, bool autoSave = false)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops.Add("DownloadSlotId", OlUserPropertyType.olText);
                uprop.Value = slotId.ToString();
                if (autoSave)
                {
                    AddinModule.CurrentInstance.EventLog.WriteEntry("S2", EventLogEntryType.Error);
                    mailItem.Save();
                }
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error adding slot id: \n {ex.Message}", EventLogEntryType.Error);
            }
            finally
            {
                if (uprop != null)
                {
                    Marshal.ReleaseComObject(uprop);
                }
                if (uprops != null)
                {
                    Marshal.ReleaseComObject(uprops);
                }
            }
        }

        /// <summary>
        /// True when a "DownloadSlotId" property is found and its value is not null; the value
        /// itself is not checked. Errors are logged and return false.
        /// </summary>
        public static bool SlotIdExists(this MailItem mailItem)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops["DownloadSlotId"];
                return uprop?.Value != null;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error getting slot id: \n {ex.Message}", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (uprop != null)
                {
                    Marshal.ReleaseComObject(uprop);
                }
                if (uprops != null)
                {
                    Marshal.ReleaseComObject(uprops);
                }
            }
        }

        /// <summary>
        /// Compares the item's sender entry ID, ignoring case, with the entry ID of each account's
        /// current user, and returns true on the first match. Any exception, inside the loop or
        /// outside it, is logged and returns true, so failures count as owned. Only when every
        /// account is checked without a match is false returned.
        /// </summary>
        public static bool IsOwnedByMe(this MailItem mailItem)
        {
            NameSpace nameSpace = null;
            Accounts accounts = null;
            AddressEntry sender = null;
            try
            {
                sender = mailItem.Sender;
                nameSpace = AddinModule.CurrentInstance.OutlookApp.Session;
                accounts = nameSpace.Accounts;
                // Accounts are indexed from 1, hence accounts[i + 1] for i from 0 to Count - 1.
                for (int i = 0; i < accounts.Count; i++)
                {
                    Account account = null;
                    Recipient recipient = null;
                    try
                    {
                        account = accounts[i + 1];
                        recipient = account.CurrentUser();
                        // With no sender, sender?.ID is null, and string.Compare orders null
                        // before any non-null string, so such an item matches no account whose
                        // EntryID is set.
                        if (string.Compare(sender?.ID, recipient.EntryID, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        AddinModule.CurrentInstance.EventLog.WriteEntry($"Error checking OwnedByMe: \n {ex.Message}", EventLogEntryType.Error);
                        return true;
                    }
                    finally
                    {
                        if (account != null)
                        {
                            Marshal.ReleaseComObject(account);
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance.EventLog.WriteEntry($"Error checking OwnedByMe: \n {ex.Message}", EventLogEntryType.Error);
                return true;
            }
            finally
            {
                if (sender != null)
                {
                    Marshal.ReleaseComObject(sender);
                }
                if (accounts != null)
                {
                    Marshal.ReleaseComObject(accounts);
                }
                if (nameSpace != null)
                {
                    Marshal.ReleaseComObject(nameSpace);
                }
            }
        }

        /// <summary>
        /// Resolves the item's store from its store entry ID via the session; a null or empty ID or
        /// any failure gives null. The returned Store is not released here.
        /// </summary>
        public static Store Store(this MailItem item, EventLog eventLog = null)
        {
            NameSpace nameSpace = null;
            try
            {
                string storeId = item.StoreEntryId(eventLog);
                if (string.IsNullOrEmpty(storeId))
                    return null;
                nameSpace = item.Session;
                return nameSpace.GetStoreFromID(storeId);
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Could not get Store: \n {ex.Message}", EventLogEntryType.Error);
                return null;
            }
            finally
            {
                if (nameSpace != null)
                    Marshal.ReleaseComObject(nameSpace);
            }
        }
        /// <summary>
        /// Gets the store entry ID as a hex string from PR_STORE_ENTRYID. If that read fails it
        /// logs a warning and falls back to the parent folder's StoreID. The result is null if the
        /// parent is not a Folder or the fallback also fails.
        /// </summary>
        public static string StoreEntryId(this MailItem item, EventLog eventLog = null)
        {
            Folder f = null;
            PropertyAccessor pa = null;
            object s = null;
            try
            {
                try
                {
                    pa = item.PropertyAccessor;
                    s = pa.GetProperty(MAPIHelper.SchemaName(PropTags.PR_STORE_ENTRYID));
                    // BinaryToString turns the binary entry ID into the string form that
                    // GetStoreFromID accepts.
                    return pa.BinaryToString(s);
                }
                catch (Exception ex)
                {
                    eventLog?.WriteEntry($"StoreID not found, looking for parent: \n{ex.Message}", EventLogEntryType.Warning);
                }
                // This fallback is reached only when the property read above threw, since its
                // success path returns.
                f = item.Parent as Folder;
                if (f != null)
                {
                    return f.StoreID;
                }
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Could not get Store id: \n{ex.Message}", EventLogEntryType.Error);
            }
            finally
            {
                if (f != null)
                    Marshal.ReleaseComObject(f);
                if (pa != null)
                    Marshal.ReleaseComObject(pa);
                // The property value is normally a managed byte array, so it is released only if
                // it is actually a COM object.
                if ((s != null) && Marshal.IsComObject(s))
                    Marshal.ReleaseComObject(s);
            }
            return null;
        }

        /// <summary>
        /// Adds the text user property "PCCUserProperty" with the value "save", not added to folder
        /// fields and with display format argument 1. A null item is ignored, and failures are
        /// logged. CreateSentCopy calls it before copying user properties without clearing, so the
        /// property survives the copy.
        /// </summary>
        private static void AddAfasProperty(this MailItem mailItem, EventLog eventLog = null)
        {
            if (mailItem == null)
                return;
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops.Add("PCCUserProperty", OlUserPropertyType.olText, false, 1);
                uprop.Value = "save";
            }
            catch (Exception ex)
            {
                eventLog?.WriteEntry($"Could not add AFAS property\n {ex.Message}", EventLogEntryType.Error);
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
        /// Removes the mail's recipients whose SMTP address is one of addresses, in any case; from
        /// the last index down, so that a removal skips no recipient.
        /// </summary>
        public static void RemoveRecipients(MailItem mailItem, ICollection<string> addresses)
        {
            // The collection is not cleared or saved here; each matching recipient is deleted from
            // the item in place.
            Recipients recipients = mailItem.Recipients;
            for (int i = recipients.Count; i >= 1; i--)
            {
                Recipient recipient = recipients[i];
                // Exchange entries are matched by their primary SMTP address through
                // GetSmtpEmailAddress, not by their Exchange address string.
                if (addresses.Contains(GetSmtpEmailAddress(recipient.AddressEntry), StringComparer.OrdinalIgnoreCase))
                    recipient.Delete();
                // Only a COM object is released (a test's recipient is not one).
                if (Marshal.IsComObject(recipient))
                    Marshal.ReleaseComObject(recipient);
            }
        }

        /// <summary>
        /// Applies a response's rejections to the outgoing data and returns the same request
        /// instance, changed in place. Rejected addresses are dropped from the request and from the
        /// mail's recipients. Rejected file tags are dropped from request.Files, and each is then
        /// looked up in hashList: a FileModel is removed from filesList, while an Attachment is
        /// deleted from the mail and released.
        /// </summary>
        public static AttachmentsSendOpRequest FilterContent(AttachmentsSendOpRequest request,
            AttachmentsSendOpResponse response,
            MailItem mailItem,
            ICollection<FileModel> filesList,
            Dictionary<Guid, object> hashList
            )
        {
            // Removal from the request's address list uses that collection's own equality, while
            // RemoveRecipients below ignores case.
            foreach (var r in response.RejectedEmailAddresses)
            {
                request.RecipientEmailAddresses.Remove(r);
            }
            RemoveRecipients(mailItem, response.RejectedEmailAddresses);
            // The loop runs over a copy of Files, so removing entries does not break the
            // enumeration.
            foreach (var file in new List<AttachmentsSendOpRequestFile>(request.Files))
            {
                if (response.RejectedFileTags.Contains(file.Filetag))
                {
                    request.Files.Remove(file);
                }
            }
            foreach (var rejectedTag in response.RejectedFileTags)
            {
                // Guid.Parse throws on a tag that is not a GUID string, which stops the loop and
                // propagates to the caller.
                Guid guid = Guid.Parse(rejectedTag);
                // An unknown tag leaves file null, so neither branch runs and only the hashList
                // removal below happens.
                hashList.TryGetValue(guid, out object file);
                if (file is FileModel fileModel)
                {
                    filesList.Remove(fileModel);
                }
                else if (file is Attachment attachment)
                {
                    attachment.Delete();
                    Marshal.ReleaseComObject(attachment);
                }
                // The entry is removed whatever type it held, so a tag that has been handled
                // cannot be looked up again.
                hashList.Remove(guid);
            }
            return request;
        }
    }
}
