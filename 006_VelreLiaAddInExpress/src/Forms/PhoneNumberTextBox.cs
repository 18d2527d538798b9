using System;
using System.Windows.Forms;
using PhoneNumbers;

namespace VelreLia.AddIn.Express.Forms
{
    /// <summary>
    /// A text box for a mobile number in international form: its Text starts with the selected
    /// country's calling code (Prefix, e.g. "+41"), followed by the number the user types. A number
    /// typed in the country's national form (e.g. "+41 079 123 45 67") is written in international
    /// form when the country changes or the box is left.
    /// </summary>
    public class PhoneNumberTextBox : TextBox
    {
        private string _prefix = string.Empty;
        private string _regionCode = string.Empty;

        /// <summary>
        /// The calling code that starts Text; a new prefix replaces the old one in front of the
        /// number.
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
            set
            {
                string number = Text.StartsWith(_prefix) ? Text.Substring(_prefix.Length) : Text;
                _prefix = value ?? string.Empty;
                Text = _prefix + number;
            }
        }

        /// <summary>
        /// Sets the country (ISO region code, e.g. "CH") whose numbers are typed.
        /// </summary>
        public void SetCountry(string regionCode)
        {
            _regionCode = regionCode ?? string.Empty;
            FormatNumber();
        }

        protected override void OnLeave(EventArgs e)
        {
            FormatNumber();
            base.OnLeave(e);
        }

        /// <summary>
        /// Writes a number that parses for the country in international form; anything else is
        /// left as typed.
        /// </summary>
        private void FormatNumber()
        {
            try
            {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
                Text = phoneUtil.Format(phoneUtil.Parse(Text, _regionCode.ToUpper()), PhoneNumberFormat.INTERNATIONAL);
            }
            catch (NumberParseException)
            {
                // not a number yet
            }
        }
    }
}
