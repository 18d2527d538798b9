/*
 * Turns Outlook recipients into RecipientsModel entries holding SMTP addresses. GetEmailAddresses
 * walks a Recipients collection and passes each recipient to GetAddressesFromRecipient. That
 * method reads the SMTP property directly, or hands distribution lists to GetAddressFromEntry,
 * which switches on the entry's user type and recurses into list members. Exchange addresses
 * become SMTP through the ExchangeUser, through a new recipient resolved in the Outlook session,
 * or through the MAPI SMTP property. The collected addresses are then trimmed, lower-cased, marked
 * internal or external by domain and de-duplicated.
 */
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Helpers
{
    public class RecipientsHelper
    {
        private EventLog EventLog;
        /// <summary>
        /// Schema name of PR_SMTP_ADDRESS, read through PropertyAccessor.GetProperty on both
        /// recipients and address entries.
        /// </summary>
        private const string PR_SMTP_ADDRESS_W = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
        private const string PR_EMAIL_ADDRESS_W = "http://schemas.microsoft.com/mapi/proptag/0x3003001F";

        private AddinModule Module { get; set; }
        private List<string> InternalDomains { get; set; }

        /// <summary>
        /// Module is null when the module passed is not an AddinModule. It is read only when an
        /// Exchange address string has to be resolved through the Outlook session. InternalDomains
        /// decides which addresses the filter marks internal.
        /// </summary>
        public RecipientsHelper(AddinExpress.MSO.ADXAddinModule module, List<string> internalDomains, EventLog eventLog = null)
        {
            Module = module as AddinModule;
            InternalDomains = internalDomains;
            EventLog = eventLog;
        }

        /// <summary>
        /// Leaves Module and InternalDomains unset; the paths that read them need the other
        /// constructor.
        /// </summary>
        public RecipientsHelper(EventLog eventLog = null)
        {
            EventLog = eventLog;
        }

        /// <summary>
        /// Generates an e-mail address list from a recipients object.
        /// Can be in different formats, from a direct entry to a group, 
        /// to a list or an outlook definition
        /// </summary>
        /// <param name="recipient"></param>
        /// <returns></returns>
        IEnumerable<RecipientsModel> GetAddressesFromRecipient(Recipient recipient)
        {
            AddressEntry addressEntry = null;
            PropertyAccessor propAccessor = null;
            try
            {
                addressEntry = recipient.AddressEntry;

                // Anything other than an Exchange or Outlook distribution list yields one entry
                // from the recipient's SMTP property. Lists go to GetAddressFromEntry for
                // expansion.
                if (addressEntry.AddressEntryUserType != OlAddressEntryUserType.olExchangeDistributionListAddressEntry && addressEntry.AddressEntryUserType != OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                {
                    propAccessor = recipient.PropertyAccessor;
                    var externalAddress = (string)propAccessor.GetProperty(PR_SMTP_ADDRESS_W);
                    return new List<RecipientsModel>() { new RecipientsModel(externalAddress) };
                }

                return GetAddressFromEntry(addressEntry);
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Error getting address from Recipient object\n" + ex.Message, EventLogEntryType.Error);
                // Null marks failure, and GetEmailAddresses treats it as no addresses.
                return null;
            }
            finally
            {
                if (null != propAccessor) Marshal.ReleaseComObject(propAccessor);
                if (null != addressEntry) Marshal.ReleaseComObject(addressEntry);
            }
        }

        /// <summary>
        /// 
        /// See https://www.add-in-express.com/creating-addins-blog/2011/12/28/outlook-email-address-details/
        /// </summary>
        /// <param name="addressEntry"></param>
        /// <returns></returns>
        IEnumerable<RecipientsModel> GetAddressFromEntry(AddressEntry addressEntry)
        {
            // Each case adds zero or more addresses. Public folders, agents, LDAP entries and user
            // types with no case add nothing, apart from a log line for the first three.
            var addresses = new List<RecipientsModel>();
            switch (addressEntry.AddressEntryUserType)
            {
                case OlAddressEntryUserType.olExchangeUserAddressEntry:
                    // Type "EX" marks an Exchange-native address rather than SMTP, so the primary
                    // SMTP address is fetched through the ExchangeUser. Other types already carry
                    // a usable address.
                    if (addressEntry.Type == "EX")
                    {
                        string exchangeUserSMTPAddress = GetSmtpAddressViaOutlookObjectModel(addressEntry);
                        addresses.Add(new RecipientsModel(exchangeUserSMTPAddress));
                    }
                    else
                    {
                        addresses.Add(new RecipientsModel(addressEntry.Address));
                    }
                    break;
                case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                    ExchangeDistributionList exchDistList = addressEntry.GetExchangeDistributionList();
                    AddressEntries exchDistListEntries = exchDistList.GetExchangeDistributionListMembers();
                    // Members are visited from Count down to 1, and each one goes through this
                    // method again, so nested lists flatten into one result. Each member, the
                    // member collection and the list object are released after use.
                    for (int i = exchDistListEntries.Count; i > 0; i--)
                    {
                        var subEntry = exchDistListEntries[i];
                        // Recursive call to handle nested distribution lists.
                        addresses.AddRange(GetAddressFromEntry(subEntry));
                        Marshal.ReleaseComObject(subEntry);
                    }

                    Marshal.ReleaseComObject(exchDistListEntries);
                    Marshal.ReleaseComObject(exchDistList);

                    break;
                case OlAddressEntryUserType.olExchangePublicFolderAddressEntry:
                    // Public folders are not supported.
                    EventLog?.WriteEntry("Unsupported call for OlAddressEntryUserType.olExchangePublicFolderAddressEntry in recipients list");
                    break;
                case OlAddressEntryUserType.olExchangeAgentAddressEntry:
                    // The Exchange Agent is not supported.
                    EventLog?.WriteEntry("Unsupported call for OlAddressEntryUserType.olExchangeAgentAddressEntry in recipients list");
                    break;
                case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:

                    ExchangeUser exchangeRemoteUser = addressEntry.GetExchangeUser();
                    // A remote user with no ExchangeUser adds nothing.
                    if (exchangeRemoteUser != null)
                    {
                        string exchangeRemoteUserSMTPAddress =
                            exchangeRemoteUser.PrimarySmtpAddress;
                        addresses.Add(new RecipientsModel(exchangeRemoteUserSMTPAddress));
                        Marshal.ReleaseComObject(exchangeRemoteUser);
                    }
                    break;

                case OlAddressEntryUserType.olOutlookContactAddressEntry:
                    if (addressEntry.Type == "EX")
                    {
                        // For a contact, the Exchange address string is resolved through a new
                        // session recipient, which needs Module to be set.
                        string SMTPaddress = GetSmtpAddressViaOutlookObjectModel(addressEntry.Address);
                        addresses.Add(new RecipientsModel(SMTPaddress));
                    }
                    else
                    {
                        addresses.Add(new RecipientsModel(addressEntry.Address));
                    }
                    break;
                case OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                    // Each member of an Outlook distribution list is expanded by recursion, as for
                    // Exchange lists, and released afterwards.
                    var members = addressEntry.Members;
                    for (int i = members.Count; i > 0; i--)
                    {
                        var subEntry = members[i];
                        if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                        {
                            // Recursive call to handle nested distribution lists.
                            addresses.AddRange(GetAddressFromEntry(subEntry));
                        }
                        else if (addressEntry.Type == "MAPIPDL")
                        {
                            if (!string.IsNullOrEmpty(subEntry.Address) && !subEntry.Address.Contains('@'))
                            {
                                var exchangeAddress = GetSmtpAddressViaOutlookObjectModel(subEntry.Address);
                                addresses.Add(new RecipientsModel(exchangeAddress));
                            }
                            else if (!string.IsNullOrEmpty(subEntry.Address))
                            {
                                var smtpAddress = subEntry.Address;
                                addresses.Add(new RecipientsModel(smtpAddress));
                            }
                        }
                        else
                        {
                            addresses.Add(new RecipientsModel(subEntry.Address));
                        }
                        Marshal.ReleaseComObject(subEntry);
                    }
                    Marshal.ReleaseComObject(members);

                    break;
                case OlAddressEntryUserType.olLdapAddressEntry:
                    // Only local objects are supported.
                    EventLog?.WriteEntry("Unsupported call for OlAddressEntryUserType.olLdapAddressEntry in recipients list");
                    break;
                case OlAddressEntryUserType.olSmtpAddressEntry:
                    addresses.Add(new RecipientsModel(addressEntry.Address));
                    break;
                case OlAddressEntryUserType.olOtherAddressEntry:
                    if (addressEntry.Type == "EX")
                    {
                        // Here the SMTP address comes from the entry's MAPI property rather than
                        // from ExchangeUser. A failed read gives null.
                        string SMTPaddress = GetSmtpAddressViaExtendedMapi(addressEntry);
                        addresses.Add(new RecipientsModel(SMTPaddress));
                    }
                    else
                    {
                        addresses.Add(new RecipientsModel(addressEntry.Address));
                    }
                    break;
            }
            return addresses;
        }

        /// <summary>
        /// Gets a list of e-mail addresses from a Outlook Recipient collection
        /// </summary>
        /// <param name="recipients"></param>
        /// <param name="filter">set to false to skip sanitizing filter</param>
        /// <returns></returns>
        public List<RecipientsModel> GetEmailAddresses(Recipients recipients, bool filter = true)
        {
            var addresses = new List<RecipientsModel>();
            try
            {
                // Recipients are walked from Count down to 1, so the list holds them in reverse
                // collection order.
                for (int i = recipients.Count; i > 0; i--)
                {
                    Recipient recipient = null;
                    try
                    {
                        recipient = recipients[i];
                        // A recipient whose address can't be read (a null result) adds none.
                        addresses.AddRange(GetAddressesFromRecipient(recipient) ?? new List<RecipientsModel>());
                    }
                    finally
                    {
                        if (recipient != null)
                            Marshal.ReleaseComObject(recipient);
                    }
                }

                // Blank addresses are dropped, and the rest are trimmed and lower-cased before the
                // domain is taken as the second piece of a split on '@'. An address whose domain
                // is not in InternalDomains is marked external. Because the comparison runs on the
                // lower-cased text, InternalDomains entries must be lower case to match.
                if (filter)
                    addresses = addresses.Where(r => !string.IsNullOrWhiteSpace(r.Address))
                        .Select(r =>
                        {
                            r.Address = r.Address.Trim().ToLower();
                            r.IsExternal = !InternalDomains.Contains(r.Address.Split('@')[1]);
                            return r;
                        }).Distinct().ToList();

                // The final list is logged as indented JSON when an EventLog was given.
                EventLog?.WriteEntry("Recipients list before sent:\n\n" + JsonConvert.SerializeObject(addresses, Formatting.Indented));

                return addresses;
            }
            catch (Exception ex)
            {
                // Any error, including one inside the filter, discards everything gathered and
                // returns an empty list.
                EventLog?.WriteEntry("Error generating recipients list:\n " + ex.Message);
                return new List<RecipientsModel>();
            }

        }

        /// <summary>
        /// Gets the buildin email address from current user (not tested for virtual group) 
        /// </summary>
        /// <returns></returns>
        public string GetCurrentEmailAddress()
        {
            // Reads the signed-in user's address from the MAPI namespace. Only Exchange user, SMTP
            // and other entry types give an address, and "EX" entries go through ExchangeUser. Any
            // other type, or an error, returns an empty string.
            NameSpace nameSpace = null;
            Recipient currentUser = null;
            AddressEntry addressEntry = null;
            try
            {
                nameSpace = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                currentUser = nameSpace.CurrentUser;
                addressEntry = currentUser.AddressEntry;
                string emailAddress = string.Empty;
                switch (addressEntry.AddressEntryUserType)
                {
                    case OlAddressEntryUserType.olExchangeUserAddressEntry:
                        if (addressEntry.Type == "EX")
                        {
                            emailAddress = GetSmtpAddressViaOutlookObjectModel(addressEntry);
                        }
                        else
                        {
                            emailAddress = addressEntry.Address;
                        }
                        break;
                    case OlAddressEntryUserType.olSmtpAddressEntry:
                        emailAddress = addressEntry.Address;
                        break;
                    case OlAddressEntryUserType.olOtherAddressEntry:
                        emailAddress = addressEntry.Address;
                        break;
                }
                return emailAddress;
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Getting CurrentUsers email address: \n " + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                if (addressEntry != null) Marshal.ReleaseComObject(addressEntry);
                if (currentUser != null) Marshal.ReleaseComObject(currentUser);
                if (nameSpace != null) Marshal.ReleaseComObject(nameSpace);
            }

            return string.Empty;
        }

        /// <summary>
        /// Calls GetExchangeUser and PrimarySmtpAddress late-bound by reflection. A null entry, or
        /// an entry with no ExchangeUser, gives an empty string, and the ExchangeUser is released
        /// once read.
        /// </summary>
        string GetSmtpAddressViaOutlookObjectModel(AddressEntry entry)
        {
            if (entry != null)
            {
                // Use the GetExchangeUser method to obtain the ExchangeUser object.
                object exchUser = entry.GetType().InvokeMember("GetExchangeUser", System.Reflection.BindingFlags.InvokeMethod, null, entry, new object[] { });

                if (exchUser != null)
                {
                    try
                    {
                        return exchUser.GetType().InvokeMember(
                                        "PrimarySmtpAddress",
                                        System.Reflection.BindingFlags.GetProperty,
                                        null, exchUser, new object[] { }).ToString();
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(exchUser);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates and resolves a recipient for the address in the Outlook session. An unresolved
        /// name, or one with no ExchangeUser, gives an empty string. The recipient, its address
        /// entry and the ExchangeUser are released once read.
        /// </summary>
        string GetSmtpAddressViaOutlookObjectModel(string exchangeAddress)
        {
            var primarySmtpAddress = string.Empty;
            var outlookRecipient = Module.OutlookApp.Session.CreateRecipient(exchangeAddress);
            outlookRecipient.Resolve();

            if (outlookRecipient.Resolved)
            {
                var outlookAddressEntry = outlookRecipient.AddressEntry;
                var outlookExchangeUser = outlookAddressEntry.GetExchangeUser();

                if (outlookExchangeUser != null)
                {
                    primarySmtpAddress = outlookExchangeUser.PrimarySmtpAddress;
                    Marshal.ReleaseComObject(outlookExchangeUser);
                }

                Marshal.ReleaseComObject(outlookAddressEntry);
            }
            Marshal.ReleaseComObject(outlookRecipient);
            return primarySmtpAddress;
        }

        /// <summary>
        /// Returns the entry's PR_SMTP_ADDRESS, or null after logging when the property cannot be
        /// read.
        /// </summary>
        string GetSmtpAddressViaExtendedMapi(AddressEntry addressEntry)
        {
            PropertyAccessor propAccessor = null;
            try
            {
                propAccessor = addressEntry.PropertyAccessor;
                return (string)propAccessor.GetProperty(PR_SMTP_ADDRESS_W);
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Error getting address trough MAPI \n" + ex.Message, EventLogEntryType.Error);
                return null;
            }
            finally
            {
                if (null != propAccessor) Marshal.ReleaseComObject(propAccessor);
            }
        }
    }
}
