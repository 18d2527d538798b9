/*
 * Outlook Account extension methods that read the account's current user through a late-bound
 * property call and turn it into an EntryID byte array or a display name. GetAccountEntryId and
 * GetDisplayUserName both go through CurrentUser. They release the Recipient it returns in a
 * finally block and return null instead of throwing when COM access fails.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using VelreLia.Crypto;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class AccountHelper
    {
        public static Recipient CurrentUser(this Account account)
        {
            try
            {
                // The property is read by reflection with GetProperty, so it is resolved at run
                // time. Any exception, or a result that is not a Recipient, yields null.
                return account.GetType().InvokeMember("CurrentUser", System.Reflection.BindingFlags.GetProperty, null, account, new object[] { }) as Recipient;
            }
            catch
            {
                return null;
            }
        }

        public static byte[] GetAccountEntryId(this Account account)
        {
            Recipient recipient = null;
            try
            {
                recipient = account.CurrentUser();

                // A missing user falls through to the final return null. Otherwise the EntryID hex
                // string becomes bytes through ToByteArray.
                if (recipient != null)
                    return recipient.EntryID.ToByteArray();
            }
            catch
            {
                return null;
            }
            finally
            {
                if (null != recipient)
                    Marshal.ReleaseComObject(recipient);
            }

            return null;
        }

        /// <summary>
        /// Turns a hex string, such as an Outlook EntryID, into its bytes.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            return CryptoUtil.HexStringToByteArray(hex);
        }

        public static string GetDisplayUserName(this Account account)
        {
            Recipient recipient = null;
            try
            {
                recipient = account.CurrentUser();

                // A null recipient or a null Name falls back to the account's UserName.
                return recipient?.Name ??
                       account.UserName;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (null != recipient)
                    Marshal.ReleaseComObject(recipient);
            }
        }
    }
}
