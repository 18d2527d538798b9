/*
 * A language entry identified by its culture code. Built from a CultureInfo, it takes the culture
 * name as its code and the native name as its display text, and equality and hashing use only the
 * code.
 */
using System.Globalization;

namespace VelreLia.AddIn.Express.VM.Model
{
    public class SupportedLanguage
    {
        public SupportedLanguage()
        {
        }

        /// <summary>
        /// For example, culture "de-DE" gives Code "de-DE" and a DisplayName written in German.
        /// </summary>
        public SupportedLanguage(CultureInfo lang)
        {
            Code = lang.Name;
            DisplayName = lang.NativeName;
        }

        public string Code { get; set; }

        public string DisplayName { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SupportedLanguage && Code.Equals((obj as SupportedLanguage).Code);
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }
    }
}
