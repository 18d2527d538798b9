/*
 * A WinForms user control that shows one recipient's email next to a skip checkbox, a
 * country-prefix dropdown and a phone number box. The country list is built once for all instances
 * in the static constructor from PhoneNrUtil.GetCountryCodes, and only the email constructor binds
 * it to the dropdown. Choosing a country pushes "+prefix" and the country code into the phone box.
 * Validation state lives only in the phone box's background colour, and toggling skip greys the
 * control, disables the inputs and raises SkipChangedEvent.
 */
using VelreLia.Shared.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace VelreLia.AddIn.Express.Forms
{
    /// <summary>
    /// The <see cref="PhoneNrEntryControl"/> displays an email and  
    /// provides a countrycode combobox with a selectable current country 
    /// and a textbox for telephone number with input validation
    /// </summary>
    public class PhoneNrEntryControl : UserControl
    {
        private Color originalBackGround;

        /// <summary>
        /// Shared by every instance; assigned once by the static constructor.
        /// </summary>
        static readonly IList<CountryEntry> _countryCodes = null;

        private IContainer components;
        private Label emailLbl;
        private CheckBox skipChkBox;
        private ToolTip toolTip;
        private ComboBox countryList;
        private PhoneNumberTextBox phoneTextBox;

        /// <summary>
        /// Temporary storage because I overwrite the emailLbl.Text and the tooltip when the text is too long
        /// </summary>
        private string _orgEmail = String.Empty;

        /// <summary>
        /// These two colours double as the validation state: IsInvalidityFlagOn compares the box
        /// background with InvalidNrFlagColor.
        /// </summary>
        private Color ValidNrFlagColor = Color.White;
        private Color InvalidNrFlagColor = Color.PaleVioletRed;

        public PhoneNrEntryControl()
        {
            InitializeComponent();
            // Read after InitializeComponent, so it holds the ControlLightLight set there; it is
            // restored when skip is unchecked.
            originalBackGround = this.BackColor;
            countryList.DropDownStyle = ComboBoxStyle.DropDownList;
            toolTip.SetToolTip(skipChkBox, AddinResource.DroppedRecipientsToolTipInfo);
        }
        /// <summary>
        /// Only this constructor binds the country list; the parameterless one leaves the dropdown
        /// without items.
        /// </summary>
        public PhoneNrEntryControl(string email) : this()
        {
            EmailAddress = email;
            countryList.DataSource = new BindingSource(_countryCodes, null);
            // ValueMember and DisplayMember name CountryEntry properties, so the list shows region
            // display names while the value is the numeric prefix.
            countryList.ValueMember = "Prefix";
            countryList.DisplayMember = "CountryName";
        }

        /// <summary>
        /// The email of the user
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _orgEmail;
            }

            set
            {
                // Example: a 35-character address shows its first 27 characters plus "..." (30 in
                // all), while _orgEmail and the tooltip keep the full text. A null value throws on
                // Length.
                if (value.Length > 30)
                {
                    emailLbl.Text = value.Substring(0, 27) + "...";
                }
                else
                {
                    emailLbl.Text = value; 
                }
                _orgEmail = value;
                toolTip.SetToolTip(emailLbl, value);
            }
        }

        /// <summary>
        /// Skip phonenumber.
        /// </summary>
        public bool Skipped 
        {
            get
            {
                return skipChkBox.Checked;
            }
            set
            {
                skipChkBox.Checked = value;
            }
        }

        /// <summary>
        /// Get the CountryEntry that represents the selected country
        /// </summary>
        public CountryEntry SelectedCountryInfo
        {

            get
            {
                return (CountryEntry)countryList.SelectedItem;
            }
        }

        /// <summary>
        /// Get the mobile phone number the user may have entered in user interface
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return phoneTextBox.Text;
            }
        }

        private void skipChkBox_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment enables both inputs only when not skipped.
            phoneTextBox.Enabled = countryList.Enabled = !Skipped;
            this.BackColor = Skipped ? Color.LightGray : originalBackGround;
            emailLbl.ForeColor = Skipped ? Color.DarkGray : Color.Black;

            // Unskipping revalidates at once; skipping clears any red flag so a disabled box shows
            // no error.
            if (!Skipped)
            {
                ValidatePhoneNr();
            }
            else
            {
                ResetValidityFlag();
            }
            // Raised after the visual state is updated, also when Skipped is set in code, since
            // that fires CheckedChanged.
            SkipChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Expose the result of the validation
        /// </summary>
        public bool IsValidPhoneNr => PhoneNrUtil.IsValidPhoneNumber(PhoneNumber);

        private void phoneTextBox_Leave(object sender, EventArgs e)
        {
            ValidatePhoneNr();
        }

        /// <summary>
        /// Background color of mobile number control. 
        /// </summary>
        public void ValidatePhoneNr()
        {
            // Judges only the entered text through PhoneNrUtil; the selected country is not passed
            // in.
            phoneTextBox.BackColor = IsValidPhoneNr ? ValidNrFlagColor : InvalidNrFlagColor;
        }

        /// <summary>
        /// Is this the control where a previous validation failed.
        /// Used for reseting to saved color when one of
        /// country, pre or postfix changes (i.e. should be revalidated)
        /// </summary>
        private bool IsInvalidityFlagOn
        {
            get
            {
                // Plain colour equality suffices because this class assigns only these two colours
                // to the box.
                return phoneTextBox.BackColor == InvalidNrFlagColor;
            }
        }

        private void ResetValidityFlag()
        {
            phoneTextBox.BackColor = ValidNrFlagColor;
        }

        /// <summary>
        /// Used by clients for alingment when several controls are added to the chrome
        /// </summary>
        public int CheckboxLeftOffset
        {
            get
            {
                return skipChkBox.Left;
            }
        }

        /// <summary>
        /// Used by clients for alingment when several controls are added to the chrome
        /// </summary>
        public int TextboxLeftOffset
        {
            get
            {
                return phoneTextBox.Left;
            }
        }

        /// <summary>
        /// Example: a Prefix of 47 gives "+47".
        /// </summary>
        private string SelectedCountryCode => "+" + SelectedCountryInfo.Prefix.ToString();

        private void countryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            phoneTextBox.Prefix = SelectedCountryCode;
            phoneTextBox.SetCountry(SelectedCountryInfo.CountryCode);
        }

        /// <summary>
        /// Text changes revalidate only while the box is flagged red, so the error clears as soon
        /// as the text becomes valid, while a new error is flagged only when focus leaves.
        /// </summary>
        private void phoneTextBox_TextChanged(object sender, EventArgs e)
        {
            // Reset invalidity flag if on and text was changed (and potentially succesfully validated on
            // focus leave)
            if (IsInvalidityFlagOn)
            {
                ValidatePhoneNr();
            }
        }

        /// <summary>
        /// The components container owns the tooltip, so disposing it releases that too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: ApplyResources loads localized layout and text from the resource
        /// file, and the event handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PhoneNrEntryControl));
            emailLbl = new Label();
            skipChkBox = new CheckBox();
            toolTip = new ToolTip(components);
            countryList = new ComboBox();
            phoneTextBox = new PhoneNumberTextBox();
            this.SuspendLayout();
            // 
            // emailLbl
            // 
            resources.ApplyResources(emailLbl, "emailLbl");
            emailLbl.Name = "emailLbl";
            toolTip.SetToolTip(emailLbl, resources.GetString("emailLbl.ToolTip"));
            // 
            // skipChkBox
            // 
            resources.ApplyResources(skipChkBox, "skipChkBox");
            skipChkBox.Name = "skipChkBox";
            toolTip.SetToolTip(skipChkBox, resources.GetString("skipChkBox.ToolTip"));
            skipChkBox.UseVisualStyleBackColor = true;
            skipChkBox.CheckedChanged += new EventHandler(skipChkBox_CheckedChanged);
            // 
            // countryList
            // 
            resources.ApplyResources(countryList, "countryList");
            countryList.DropDownStyle = ComboBoxStyle.DropDownList;
            countryList.DropDownWidth = 200;
            countryList.FormattingEnabled = true;
            countryList.Name = "countryList";
            toolTip.SetToolTip(countryList, resources.GetString("countryList.ToolTip"));
            countryList.SelectedIndexChanged += new EventHandler(countryList_SelectedIndexChanged);
            // 
            // phoneTextBox
            // 
            resources.ApplyResources(phoneTextBox, "phoneTextBox");
            phoneTextBox.Name = "phoneTextBox";
            phoneTextBox.Prefix = "";
            toolTip.SetToolTip(phoneTextBox, resources.GetString("phoneTextBox.ToolTip"));
            phoneTextBox.TextChanged += new EventHandler(phoneTextBox_TextChanged);
            phoneTextBox.Leave += new EventHandler(phoneTextBox_Leave);
            // 
            // PhoneNrEntryControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.Controls.Add(countryList);
            this.Controls.Add(skipChkBox);
            this.Controls.Add(phoneTextBox);
            this.Controls.Add(emailLbl);
            this.Name = "PhoneNrEntryControl";
            toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public class CountryEntry
        {
            public string CountryCode { get; set; }

            public int Prefix { get; set; }

            /// <summary>
            /// RegionInfo throws for an unknown or malformed code; the catch falls back to showing
            /// the raw code.
            /// </summary>
            public string CountryName
            {
                get
                {
                    try
                    {
                        return new RegionInfo(CountryCode).DisplayName;
                    }
                    catch
                    {
                        return CountryCode;
                    }
                }
            }
        }

        static PhoneNrEntryControl()
        {
            // A static constructor runs once per type before first use, so the list is built
            // exactly once.
            if (_countryCodes == null)
            {
                _countryCodes = PhoneNrUtil.GetCountryCodes().Select(c => new CountryEntry { CountryCode = c.Key, Prefix = c.Value }).ToList();
            }
        }

        /// <summary>
        /// Raised from skipChkBox_CheckedChanged with this control as sender.
        /// </summary>
        public event AuthSkipChangedEventHandler SkipChangedEvent;
    }
}
