/*
 * Declares the Extended MAPI COM interfaces and native memory functions that managed code needs,
 * plus a helper that reads the list of property tags an object holds. GetPropList asks an
 * IMAPIProp for its native tag array. It copies each 32-bit tag into a managed PropTags array,
 * then frees the native buffer with MAPIFreeBuffer in a finally block. The interface methods hand
 * back raw HRESULTs, so callers must check the returned int themselves.
 */
using System;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace VelreLia.AddIn.Express.Model
{
    public partial class MAPI
    {
        /// <summary>
        /// Used as the Guid attribute of IMAPIProp, so a cast to that interface makes
        /// QueryInterface request this IID.
        /// </summary>
        public const string IID_IMAPIProp = "00020303-0000-0000-C000-000000000046";

        public const string IID_IMAPIMessage = "00020307-0000-0000-C000-000000000046";

        [DllImport("MAPI32.DLL", EntryPoint = "FreeProws@4", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeProws(IntPtr prows);

        /// <summary>
        /// Releases memory that MAPI allocated on the caller's behalf, such as the tag array that
        /// IMAPIProp.GetPropList returns.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MAPIFreeBuffer(IntPtr lpBuffer);

        private const uint MAPI_UNICODE = 0x80000000; // 2147483648 

        /// <summary>
        /// Returns null when the MAPI call reports failure instead of throwing. useUnicode sets
        /// MAPI_UNICODE so that string property tags come back in their Unicode form.
        /// </summary>
        public static PropTags[] GetPropList(IMAPIProp src, bool useUnicode = true)
        {
            // size of MAPIPropTag struct. It's just 32 bit member inside struct
            var propTagSize = Marshal.SizeOf(typeof(Int32));
            // Starts at zero so that the finally block frees only a buffer MAPI actually handed
            // back.
            var mapiPropListPtr = IntPtr.Zero;
            try
            {
                var flags = useUnicode ? MAPI_UNICODE : 0;
                var result = src.GetPropList(flags, out mapiPropListPtr); // memory is released with MAPIFreeBuffer()

                // Any nonzero HRESULT means failure and yields null. The finally block still runs
                // and frees the pointer if MAPI set it.
                if (result != 0) return null;

                // The native array begins with a 32-bit count, and the tags follow directly after
                // it.
                var propertyCount = (uint) Marshal.ReadInt32(mapiPropListPtr);

                var propTags = new PropTags[propertyCount];

                for (var i = 0; i < propertyCount; i++)
                {
                    // Tag i sits one count field past the start. With 4-byte entries, i = 2 reads
                    // offset 4 + 2 * 4 = 12. The uint cast reinterprets the signed read so that
                    // tags with the high bit set keep their value.
                    propTags[i] = (PropTags) (uint) Marshal.ReadInt32(mapiPropListPtr + propTagSize + (i * propTagSize));
                }

                return propTags;
            }
            finally
            {
                if (mapiPropListPtr != IntPtr.Zero)
                    MAPIFreeBuffer(mapiPropListPtr);
            }
        }

        [Guid(IID_IMAPIProp)]
        [ComVisible(false)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComImport]
        public interface IMAPIProp
        {
            /// <summary>
            /// PreserveSig returns each HRESULT as an int rather than raising an exception. The
            /// declaration order matters because each call binds to a native vtable slot by
            /// position.
            /// </summary>
            [PreserveSig]
            int GetLastError(
                int hResult,
                uint ulFlags,
                [Out] out IntPtr lppMAPIError);

            [PreserveSig]
            int SaveChanges(uint ulFlags);

            [PreserveSig]
            int GetProps(
                IntPtr lpPropTagArray,
                uint ulFlags,
                [Out] out uint lpcValues,
                [Out] out IntPtr lppPropArray);

            [PreserveSig]
            int GetPropList(
                uint ulFlags,
                [Out] out IntPtr lppPropTagArray);

            [PreserveSig]
            int OpenProperty(
                uint ulPropTag,
                ref Guid lpiid,
                uint ulInterfaceOptions,
                uint ulFlags,
                [Out] out IntPtr lppUnk);

            [PreserveSig]
            int SetProps(
                uint cValues,
                IntPtr lpPropArray,
                [Out] out IntPtr lppProblems);

            [PreserveSig]
            int DeleteProps(
                IntPtr lpPropTagArray,
                [Out] out IntPtr lppProblems);

            [PreserveSig]
            int CopyTo(
                uint ciidExclude,
                ref Guid rgiidExclude,
                IntPtr lpExcludeProps,
                uint ulUIParam,
                IntPtr lpProgress,
                ref Guid lpInterface,
                IntPtr lpDestObj,
                uint ulFlags,
                [Out] out IntPtr lppProblems);

            [PreserveSig]
            int CopyProps(
                IntPtr lpIncludeProps,
                uint ulUIParam,
                IntPtr lpProgress,
                ref Guid lpInterface,
                IntPtr lpDestObj,
                uint ulFlags,
                [Out] out IntPtr lppProblems);

            [PreserveSig]
            int GetNamesFromIDs(
                [Out] out IntPtr lppPropTags,
                ref Guid lpPropSetGuid,
                uint ulFlags,
                [Out] out uint lpcPropNames,
                [Out] [MarshalAs(UnmanagedType.LPArray)] out IntPtr lpppPropNames);

            [PreserveSig]
            int GetIDsFromNames(
                uint cPropNames,
                ref IntPtr lppPropNames,
                uint ulFlags,
                [Out] [MarshalAs(UnmanagedType.LPArray)] out IntPtr lppPropTags);
        }


        /// <summary>
        /// Each member is a single bit, so members combine with bitwise OR. For example, a read
        /// message with attachments is 0x01 | 0x10 = 0x11.
        /// </summary>
        [Flags]
        public enum MessageFlags
        {
            MSGFLAG_READ = 0x00000001,
            MSGFLAG_UNMODIFIED = 0x00000002,
            MSGFLAG_SUBMIT = 0x00000004,
            MSGFLAG_UNSENT = 0x00000008,
            MSGFLAG_HASATTACH = 0x00000010,
            MSGFLAG_FROMME = 0x00000020,
            MSGFLAG_ASSOCIATED = 0x00000040,
            MSGFLAG_RESEND = 0x00000080,
            MSGFLAG_RN_PENDING = 0x00000100,
            MSGFLAG_NRN_PENDING = 0x00000200
        }

        /// <summary>
        /// Casting a MAPI message object to this type makes QueryInterface request the
        /// IID_IMAPIMessage interface.
        /// </summary>
        [Guid(IID_IMAPIMessage)]
        [ComVisible(false)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComImport]
        public interface IMessage : IMAPIProp
        {
            [PreserveSig]
            int GetAttachmentTable();

            [PreserveSig]
            int OpenAttach();

            [PreserveSig]
            int CreateAttach();

            [PreserveSig]
            int DeleteAttach();

            [PreserveSig]
            int GetRecipientTable();

            [PreserveSig]
            int ModifyRecipients();

            [PreserveSig]
            int SubmitMessage();

            [PreserveSig]
            int SetReadFlag();
        }
    }
}
