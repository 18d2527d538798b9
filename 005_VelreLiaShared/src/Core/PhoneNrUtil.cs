/*
 * Wraps the libphonenumber port to normalize, validate, mask and hash phone numbers and to list
 * region dialing codes. Formatting goes through the private Parse and Format pair, which
 * upper-case the region and fall back to the raw input when parsing fails.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PhoneNumbers;

namespace VelreLia.Shared.Core
{
    public static class PhoneNrUtil
    {
        public static String Format(String phoneNr)
        {
            // Without a region the number can only be parsed from its leading '+' and country
            // code.
            if (!phoneNr.StartsWith("+")) throw new ArgumentException("Phone number must start with '+' as there is no region info");

            return PhoneNrUtil.Format(phoneNr, string.Empty, PhoneNumberFormat.E164);
        }

        public static String ExtractCountryCode(String phoneNr, String countryCode = "")
        {
            PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
            countryCode = countryCode == null ? "" : countryCode.ToUpper();

            try
            {
                // Returns the dialing prefix, e.g. "+41" for a Swiss number; any parse failure
                // gives an empty string.
                return "+" + phoneUtil.Parse(phoneNr, countryCode).CountryCode.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static PhoneNumber Parse(String phoneNr, String countryCode)
        {
            PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
            countryCode = countryCode == null ? "" : countryCode.ToUpper();

            return phoneUtil.Parse(phoneNr, countryCode);
        }

        private static String Format(String phoneNr, String countryCode, PhoneNumberFormat format = PhoneNumberFormat.E164)
        {
            try
            {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
                var pn = PhoneNrUtil.Parse(phoneNr, countryCode ?? string.Empty);
                return phoneUtil.Format(pn, format);
            }
            catch (NumberParseException)
            {
                // Unparseable input comes back unchanged, so callers can't tell it from a
                // formatted result.
                return phoneNr;
            }
        }

        public static string Hash(string phoneNr)
        {
            // Normalizing to E.164 first makes differently spaced spellings of one number hash
            // alike; input without '+' throws.
            return ConvertString.Instance.ToSHA256(PhoneNrUtil.Format(phoneNr));
        }

        public static bool IsValidPhoneNumber(string nr, string countryCode = "")
        {
            try
            {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();

                var pn = PhoneNrUtil.Parse(nr, countryCode);

                return phoneUtil.IsValidNumber(pn);
            }
            catch (NumberParseException)
            {
                return false;
            }
        }

        public static string Mask(string phoneNr, int leading, int trailing, char mask = '*', string countryCode = "")
        {
            string res = PhoneNrUtil.Format(phoneNr, countryCode, PhoneNumberFormat.INTERNATIONAL);
            // Keeps the first leading and the last trailing characters of the international form
            // and masks the rest, spaces included; "+41 44 123 45 67" with 3 and 2 gives "+41",
            // eleven mask characters, then "67".
            return new string(Enumerable.Range(0, res.Length).Select(i => i >= leading && i < res.Length - trailing ? mask : res[i]).ToArray());
        }

        public static Dictionary<string, int> GetCountryCodes()
        {
            PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();

            return phoneUtil.GetSupportedRegions().OrderBy(c => c)
                .ToDictionary(c => c, c => phoneUtil.GetCountryCodeForRegion(c));
        }
    }
}
