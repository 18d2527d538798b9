/*
 * String helpers behind one lazily built shared instance: a SHA-256 hex digest, UTF-8 Base64
 * encoding and decoding with a validity test, and accent stripping, which one decode variant
 * applies to its result. A static size formatter works without the instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;

namespace VelreLia.Shared.Core
{
   public sealed class ConvertString
    {
        /// <summary>
        /// volatile, together with the second null check inside the lock, keeps racing first
        /// callers from building two instances or seeing a half-built one.
        /// </summary>
        private static volatile ConvertString instance;
        private static object syncRoot = new Object();

        private ConvertString() { }

        public static ConvertString Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ConvertString();
                    }
                }

                return instance;
            }
        }

        public string ToSHA256(String plainText)
        {

            var sha256Managed = new SHA256Managed();
            string hash = string.Empty;

            // Compute hash from string bytes
            byte[] hashBytes = sha256Managed.ComputeHash(System.Text.Encoding.UTF8.GetBytes(plainText), 0, Encoding.UTF8.GetByteCount(plainText));
            // Two lowercase hex digits per byte turn the 32-byte digest into 64 characters.
            foreach (byte x in hashBytes)
            {
                hash += String.Format("{0:x2}", x);
            }

            return hash;
                       
        }

        public string EncodeTo64UTF8(string source)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(source);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public string DecodeFrom64(string source)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(source);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Only reports whether decoding succeeds; null input is caught too and gives false.
        /// </summary>
        public bool IsBase64String(string source)
        {
            try
            {
                System.Convert.FromBase64String(source);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public string DecodeFrom64ForContentDisposition(string source)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(source);
            string str = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            return RemoveDiacritics(str);
        }

        public string RemoveDiacritics(string text)
        {
            // Form D splits é into e plus a combining mark; dropping non-spacing marks and
            // recomposing with Form C leaves e.
            string formD = text.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            foreach (char ch in formD)
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string CalcHumanFileSize(long FileSize)
        {
            string sReturn = "";

            try
            {
                String[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

                // Zero is handled first because the logarithm of 0 is negative infinity; this
                // result has no space before the suffix.
                if (FileSize == 0)
                    return "0" + sizeSuffixes[0];

                long bytes = Math.Abs(FileSize);
                // 1536 gives floor(log1024 1536) = 1, then 1536 / 1024 = 1.5, which is shown as
                // 1.5 KB in the current culture.
                int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
                double num = Math.Round(bytes / Math.Pow(1024, place), 2);
                return (Math.Sign(FileSize) * num).ToString() + " " + sizeSuffixes[place];
            }
            catch (Exception)
            {
                // Reached when Math.Abs overflows on long.MinValue; the raw number is returned
                // without a suffix.
                sReturn=FileSize.ToString();
            }
            

            return sReturn;
        }
    }
}
