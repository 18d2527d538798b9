using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelreLia.AddIn.Express.Forms
{
    /// <summary>
    /// Asks for the mobile numbers of the recipients that have no key for end-to-end encryption: one
    /// <see cref="PhoneNrEntryControl"/> per recipient, under headers aligned with the rows' text box
    /// and check box. OK is enabled only while every row that is not skipped holds a valid number.
    /// </summary>
    public class PhoneNrEntryDialog : Form
    {
        private Label infoLabel;
        private Label phoneHeaderLabel;
        private Label skipHeaderLabel;
        private Button okButton;
        private Button cancelButton;

        public PhoneNrEntryDialog(IEnumerable<string> emailAddresses)
        {
            InitializeComponent();
            int top = phoneHeaderLabel.Bottom;
            foreach (var address in emailAddresses)
            {
                var row = new PhoneNrEntryControl(address) { Left = infoLabel.Left, Top = top };
                top = row.Bottom;
                phoneHeaderLabel.Left = row.Left + row.TextboxLeftOffset;
                skipHeaderLabel.Left = row.Left + row.CheckboxLeftOffset;
                row.SkipChangedEvent += (s, e) => UpdateOkButton();
                foreach (Control control in row.Controls)
                    control.TextChanged += (s, e) => UpdateOkButton();
                Rows.Add(row);
                this.Controls.Add(row);
            }
            // The buttons are anchored to the bottom: they move below the rows.
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + top - phoneHeaderLabel.Bottom);
            UpdateOkButton();
        }

        /// <summary>
        /// The recipients' rows, in the order of their addresses.
        /// </summary>
        public List<PhoneNrEntryControl> Rows { get; } = new List<PhoneNrEntryControl>();

        /// <summary>
        /// The number entered for each recipient that is not skipped, by address; a skipped one is
        /// dropped.
        /// </summary>
        public Dictionary<string, string> MobileNumbers => Rows.Where(r => !r.Skipped).ToDictionary(r => r.EmailAddress, r => r.PhoneNumber);

        private void UpdateOkButton()
        {
            okButton.Enabled = Rows.All(r => r.Skipped || r.IsValidPhoneNr);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(PhoneNrEntryDialog));
            this.infoLabel = new Label();
            this.phoneHeaderLabel = new Label();
            this.skipHeaderLabel = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // infoLabel
            // 
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.Name = "infoLabel";
            // 
            // phoneHeaderLabel
            // 
            resources.ApplyResources(this.phoneHeaderLabel, "phoneHeaderLabel");
            this.phoneHeaderLabel.Name = "phoneHeaderLabel";
            // 
            // skipHeaderLabel
            // 
            resources.ApplyResources(this.skipHeaderLabel, "skipHeaderLabel");
            this.skipHeaderLabel.Name = "skipHeaderLabel";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // PhoneNrEntryDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.okButton;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.skipHeaderLabel);
            this.Controls.Add(this.phoneHeaderLabel);
            this.Controls.Add(this.infoLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PhoneNrEntryDialog";
            this.ResumeLayout(false);
        }
    }
}
