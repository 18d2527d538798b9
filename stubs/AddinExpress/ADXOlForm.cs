// Stand-in for Add-in Express's Outlook form (AddinExpress.OL.ADXOlForm), which is not served here. Under Add-in
// Express the form is shown in a region of an Outlook window; here it is a plain WinForms Form.
using System;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace AddinExpress.OL
{
    public class ADXOlForm : Form
    {
        public delegate void BeforeFormShow_EventHandler();

        public delegate void AfterFormShow_EventHandler();

        public delegate void ADXDPIChanged_EventHandler(object sender, ADXDPIChangedEventArgs e);

        /// <summary>Raised when the window is about to show the form.</summary>
        public event BeforeFormShow_EventHandler ADXBeforeFormShow;

        /// <summary>Raised after the window has shown the form.</summary>
        public event AfterFormShow_EventHandler ADXAfterFormShow;

        public event ADXDPIChanged_EventHandler ADXDPIChanged;

        /// <summary>The module that registered the form.</summary>
        public ADXAddinModule AddinModule => ADXAddinModule.CurrentInstance;

        /// <summary>The DPI of the screen the form is on.</summary>
        public int DPI { get; } = 96;

        /// <summary>The Outlook Explorer the form is shown in, or null.</summary>
        public object ExplorerObj { get; internal set; }

        /// <summary>The Outlook Inspector the form is shown in, or null.</summary>
        public object InspectorObj { get; internal set; }

        public new virtual void Show()
        {
            base.Show();
        }

        public new virtual void Hide()
        {
            base.Hide();
        }
    }

    public class ADXDPIChangedEventArgs : EventArgs
    {
        public ADXDPIChangedEventArgs(double dpiFactor)
        {
            DPIFactor = dpiFactor;
        }

        /// <summary>The new DPI divided by the old one.</summary>
        public double DPIFactor { get; }
    }
}
