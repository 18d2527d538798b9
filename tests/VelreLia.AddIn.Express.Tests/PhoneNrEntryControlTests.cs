/*
 * Drives one recipient's row of the mobile number entry inside a real, shown form. Choosing a
 * country writes its dialling prefix into the number box, and a changed country replaces that
 * prefix. Validation colours the box white for a valid number and pale violet red for an invalid
 * one. Marking the row skipped raises its event, disables the box and resets its colour.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelreLia.AddIn.Express.Forms;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// A recipient's row of the mobile number entry, shown in a form (under Xvfb).
    /// </summary>
    public class PhoneNrEntryControlTests
    {
        [Fact]
        public void TheChosenCountryPrefixesTheNumberThatIsValidatedAndSkipClearsTheFlag()
        {
            using (var form = new Form())
            {
                var row = new PhoneNrEntryControl("someone@example.com");
                form.Controls.Add(row);
                form.Show();
                // The inner controls are found by their names, so renaming them in the control
                // breaks this test.
                var countries = (ComboBox)row.Controls["countryList"];
                var phone = (PhoneNumberTextBox)row.Controls["phoneTextBox"];
                bool skipChanged = false;
                row.SkipChangedEvent += (s, e) => skipChanged = true;

                Assert.True(countries.Items.Count > 200);
                // The list is searched by country code rather than by index, so the test does not
                // depend on the list's order.
                countries.SelectedIndex = countries.Items.Cast<PhoneNrEntryControl.CountryEntry>().ToList().FindIndex(c => c.CountryCode == "CH");
                Assert.Equal("+41", row.PhoneNumber);

                // Typed in the national form after the prefix.
                phone.AppendText("079 123 45 67");
                // Validation runs only when it is called here; typing into the box alone is not
                // relied on to validate the number.
                row.ValidatePhoneNr();
                Assert.True(row.IsValidPhoneNr);
                Assert.Equal(Color.White, phone.BackColor);

                // Another country replaces the prefix in front of the number.
                countries.SelectedIndex = countries.Items.Cast<PhoneNrEntryControl.CountryEntry>().ToList().FindIndex(c => c.CountryCode == "DE");
                Assert.StartsWith("+49", row.PhoneNumber);
                // Only two digits follow the prefix, which is too short to validate.
                phone.Text = phone.Prefix + "12";
                row.ValidatePhoneNr();
                Assert.False(row.IsValidPhoneNr);
                Assert.Equal(Color.PaleVioletRed, phone.BackColor);

                row.Skipped = true;
                Assert.True(skipChanged);
                Assert.False(phone.Enabled);
                // Skipping resets the colour to white even though the number left in the box is
                // invalid.
                Assert.Equal(Color.White, phone.BackColor);
            }
        }
    }
}
