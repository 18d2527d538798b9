/*
 * Helpers that move SecureString contents through unmanaged memory. One copies a SecureString into
 * a managed string, one builds a SecureString from a string one character at a time, and one
 * compares two SecureStrings byte by byte. Each method that makes an unmanaged copy zeroes and
 * frees it in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VelreLia.AddIn.Express.VM.Helpers
{
    static class Extensions
    {
        /// <summary>
        /// Returns null for a null input. Otherwise it copies the secret into a zero-terminated
        /// unmanaged Unicode buffer and reads that buffer back as a managed string.
        /// </summary>
        public static string AsString(this SecureString value)
        {
            if (value == null)
                return null;

            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
        public static SecureString CreateSecureString(string s)
        {
            var retVal = new SecureString();
            foreach (var item in s)
            {
                retVal.AppendChar(item);
            }

            return retVal;
        }

        /// <summary>
        /// Two nulls count as equal, and exactly one null counts as unequal.
        /// </summary>
        public static bool EqualTo(this SecureString ss1, SecureString ss2)
        {
            if (ss1 == null && ss2 == null)
                return true;

            if (ss1 == null || ss2 == null)
                return false;

            var bstr1 = IntPtr.Zero;
            var bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                // A BSTR stores its length in bytes in the four bytes just before the pointer, so
                // offset -4 gives the byte count. For example, "abc" gives 6, and the loop then
                // compares 6 bytes.
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2)
                {
                    for (var x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2)
                            return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (bstr2 != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr1);
            }
        }



    }
}
