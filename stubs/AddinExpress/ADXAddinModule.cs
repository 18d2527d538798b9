// Stand-in for Add-in Express (AddinExpress.MSO / AddinExpress.OL), which is not served here: the module's base
// class, the ribbon button and the registration of the add-in's Outlook forms. It is the host's side of the add-in.
// It makes nothing run by itself: it keeps what the module registers, and its host-side calls (ConnectHost,
// CreateForm) are what Outlook, through Add-in Express, would call, so that the project's own code runs.
using System;
using System.Collections.Generic;
using System.Linq;
using AddinExpress.OL;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Base class of the add-in's module: the host makes one module and hands it Outlook's Application.
    /// </summary>
    public class ADXAddinModule
    {
        /// <summary>The module the host made last.</summary>
        public static ADXAddinModule CurrentInstance { get; private set; }

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        /// <summary>The host's Application object (Outlook's), given at connection.</summary>
        public object HostApplication { get; private set; }

        /// <summary>Raised once the host has connected the module: the add-in's start.</summary>
        public event EventHandler AddinStartupComplete;

        /// <summary>The ribbon buttons the module shows.</summary>
        public IList<ADXRibbonButton> RibbonButtons { get; } = new List<ADXRibbonButton>();

        /// <summary>The forms the module shows in Outlook's windows.</summary>
        public IList<ADXOlFormsCollectionItem> Forms { get; } = new List<ADXOlFormsCollectionItem>();

        /// <summary>Host side: connects the module to the host's Application and starts it.</summary>
        public void ConnectHost(object hostApplication)
        {
            HostApplication = hostApplication;
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when Outlook sends an item; a handler may cancel the send.</summary>
        public event ADXOlItemSend_EventHandler ItemSend;
    }

    /// <summary>Handler of Outlook's send of an item.</summary>
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    /// <summary>The item Outlook sends (a MailItem for a mail), and whether the send is cancelled.</summary>
    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>Where a ribbon control is shown.</summary>
    public enum ADXRibbons
    {
        Explorer,
        ComposeInspector,
        ReadInspector
    }

    /// <summary>Handler of a ribbon button click: the window (Explorer or Inspector) it was clicked in, and for a
    /// toggle button its new state.</summary>
    public delegate void ADXRibbonButtonClick_EventHandler(object sender, object context, bool pressed);

    public class ADXRibbonButton
    {
        public string Caption { get; set; }

        public ADXRibbons Ribbons { get; set; }

        /// <summary>A toggle button keeps its Pressed state between clicks.</summary>
        public bool ToggleButton { get; set; }

        public bool Pressed { get; set; }

        public event ADXRibbonButtonClick_EventHandler OnClick;

    }
}

namespace AddinExpress.OL
{
    /// <summary>The Outlook windows a form is shown in.</summary>
    public enum ADXOlWindows
    {
        Explorer,
        ComposeInspector
    }

    /// <summary>
    /// A form class the module registers for a kind of Outlook window; the host makes one form of it per window.
    /// </summary>
    public class ADXOlFormsCollectionItem
    {
        private readonly List<ADXOlForm> _forms = new List<ADXOlForm>();

        public ADXOlFormsCollectionItem(Type formClass, ADXOlWindows windows)
        {
            FormClass = formClass;
            Windows = windows;
        }

        public Type FormClass { get; }

        public ADXOlWindows Windows { get; }

        /// <summary>The form of this class shown in the window (Explorer or Inspector), or null.</summary>
        public ADXOlForm GetForm(object window)
        {
            return _forms.FirstOrDefault(f => f.InspectorObj == window || f.ExplorerObj == window);
        }

        /// <summary>Host side: a window of this item's kind opened; makes its form (sets ADXOlForm's window).</summary>
        public ADXOlForm CreateForm(object window)
        {
            var form = (ADXOlForm)Activator.CreateInstance(FormClass);
            if (Windows == ADXOlWindows.Explorer)
                form.ExplorerObj = window;
            else
                form.InspectorObj = window;
            _forms.Add(form);
            return form;
        }
    }
}
