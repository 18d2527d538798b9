using AddinExpress.MSO;
using AddinExpress.OL;
using DMS4Legal;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelreLia.AddIn.Express.Events;
using VelreLia.AddIn.Express.Forms;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.Services;
using VelreLia.AddIn.Express.Views;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Shared;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express
{
    public enum InitialVelreLiaAction
    {
        None,
        UploadRequest,
        AddFiles,
        Dms4Legal,
        Integration,
        Convert
    }

    /// <summary>
    /// How a message goes out: with files, with a request, or traditionally.
    /// </summary>
    public enum SendMethod
    {
        WithFiles,
        WithRequest,
        Traditional
    }

    /// <summary>
    /// The add-in's module: Outlook, through Add-in Express, makes it and starts it. It holds the
    /// settings, registers the services the view models resolve, the forms and ribbon buttons, and
    /// connects the events. Exposed to COM so that other processes can create mail items with
    /// attached files (IVelreLia).
    /// </summary>
    [ComVisible(true), Guid("5B0E3C1A-7D2F-4C8E-9A61-2F4D8B3E7C90"), ProgId("VelreLia.AddinModule")]
    public partial class AddinModule : ADXAddinModule, IAddinModuleService, IVelreLia
    {
        #region Fields

        internal ADXRibbonButton btnNewMailWithFiles;
        internal ADXRibbonButton btnNewMailWithRequest;
        internal ADXRibbonButton btnNewMailWithDms4Legal;
        internal ADXRibbonButton btnConvert;
        internal ADXRibbonButton btnRequestUpload;
        internal ADXRibbonButton btnDownload;

        private ADXOlFormsCollectionItem filesFormItem;
        private ADXOlFormsCollectionItem requestFormItem;
        private ADXOlFormsCollectionItem slotTrackerFormItem;

        private OutlookItemsEvents _outlookItemsEvents;
        private OutlookService _outlookService;

        private InitialVelreLiaAction _initAction = InitialVelreLiaAction.None;
        private IDictionary<string, string> _initFiles;

        #endregion

        public AddinModule()
        {
            InitializeComponent();
            AddinStartupComplete += AddinModule_AddinStartupComplete;
            ItemSend += AddinModule_ItemSend;
        }

        #region Component Designer generated code

        /// <summary>
        /// Registers the ribbon buttons and the forms with the host.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnNewMailWithFiles = new ADXRibbonButton { Caption = "New mail with files", Ribbons = ADXRibbons.Explorer };
            this.btnNewMailWithRequest = new ADXRibbonButton { Caption = "New upload request", Ribbons = ADXRibbons.Explorer };
            this.btnNewMailWithDms4Legal = new ADXRibbonButton { Caption = "New mail with DMS4Legal files", Ribbons = ADXRibbons.Explorer };
            this.btnConvert = new ADXRibbonButton { Caption = "Convert attachments", Ribbons = ADXRibbons.ComposeInspector };
            this.btnRequestUpload = new ADXRibbonButton { Caption = "Request upload", Ribbons = ADXRibbons.ComposeInspector, ToggleButton = true };
            this.btnDownload = new ADXRibbonButton { Caption = "Download files", Ribbons = ADXRibbons.ReadInspector };
            this.btnNewMailWithFiles.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnNewMailWithFiles_OnClick);
            this.btnNewMailWithRequest.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnNewMailWithRequest_OnClick);
            this.btnNewMailWithDms4Legal.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnNewMailWithDms4Legal_OnClick);
            this.btnConvert.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnConvert_OnClick);
            this.btnRequestUpload.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnRequestUpload_OnClick);
            this.btnDownload.OnClick += new ADXRibbonButtonClick_EventHandler(this.btnDownload_OnClick);
            this.RibbonButtons.Add(this.btnNewMailWithFiles);
            this.RibbonButtons.Add(this.btnNewMailWithRequest);
            this.RibbonButtons.Add(this.btnNewMailWithDms4Legal);
            this.RibbonButtons.Add(this.btnConvert);
            this.RibbonButtons.Add(this.btnRequestUpload);
            this.RibbonButtons.Add(this.btnDownload);

            this.filesFormItem = new ADXOlFormsCollectionItem(typeof(InspectorAdxFilesFormWPF), ADXOlWindows.ComposeInspector);
            this.requestFormItem = new ADXOlFormsCollectionItem(typeof(InspectorAdxRequestFormWPF), ADXOlWindows.ComposeInspector);
            this.slotTrackerFormItem = new ADXOlFormsCollectionItem(typeof(ExplorerAdxSlotTrackerForm), ADXOlWindows.Explorer);
            this.Forms.Add(this.filesFormItem);
            this.Forms.Add(this.requestFormItem);
            this.Forms.Add(this.slotTrackerFormItem);
        }

        #endregion

        #region Module

        public static new AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        public EventLog EventLog { get; } = new EventLog("VelreLia") { Source = SourceApplication.OutlookAddIn };

        public Application OutlookApp => HostApplication as Application;

        /// <summary>
        /// A WebApiClient on ApiUrl, ApiKey and ApiSecret; null when ApiUrl is not a valid address.
        /// </summary>
        public WebApiClient ApiClient { get; private set; }

        /// <summary>
        /// True when the start could not reach the server (GetServerInfo failed).
        /// </summary>
        public bool FailedToConnect { get; private set; }

        public OutlookItemEvents OutlookItemEvents { get; private set; }

        /// <summary>
        /// The download slot id of the last send; ItemAdd writes it on the sent item.
        /// </summary>
        public Guid LastDownloadId { get; set; }

        /// <summary>
        /// The start: reads the settings, connects to the server, registers the services the view
        /// models resolve and connects the events.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            LoadSettings();
            ConnectToServer();

            DispatcherHelper.Initialize();
            _outlookService = new OutlookService(this);
            SimpleIoc.Default.Register<IAddinModuleService>(() => this);
            SimpleIoc.Default.Register<IDialogService, DialogPresenter>();
            SimpleIoc.Default.Register<IResourceService, ResourceService>();
            SimpleIoc.Default.Register<ILanguageService>(() => new LanguageService(ApiClient, EventLog));
            SimpleIoc.Default.Register<IOutlookService>(() => _outlookService);

            OutlookItemEvents = new OutlookItemEvents(this);
            CheckEventsConnection();
        }

        private void ConnectToServer()
        {
            try
            {
                ApiClient = new WebApiClient(ApiUrl, ApiKey, ApiSecret);
                // Run off the add-in's thread, so its synchronization context can't block the call.
                var serverInfo = Task.Run(() => ApiClient.GetServerInfo()).Result;
                FailedToConnect = false;
                EventLog?.WriteEntry($"Connected to the VelreLia server {ApiUrl}, version {serverInfo.Version}", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                FailedToConnect = true;
                EventLog?.WriteEntry($"Could not connect to the VelreLia server {ApiUrl}: \n {ex.GetBaseException().Message}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Connects the Sent Items events when they are not connected yet.
        /// </summary>
        public void CheckEventsConnection()
        {
            if (_outlookItemsEvents?.IsConnected == true)
                return;

            NameSpace nameSpace = null;
            try
            {
                if (_outlookItemsEvents == null)
                    _outlookItemsEvents = new OutlookItemsEvents(this);
                nameSpace = OutlookApp.Session;
                _outlookItemsEvents.ConnectTo(nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Could not connect the Sent Items events: \n " + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                if (nameSpace != null)
                    Marshal.ReleaseComObject(nameSpace);
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Reads the settings from Software\VelreLia (current user before local machine), each
        /// under its property's name.
        /// </summary>
        private void LoadSettings()
        {
            var regHelper = new RegistryHelper(RegistryView.Registry32, @"Software\VelreLia");
            PasswordSendMode = regHelper.ReadKey(nameof(PasswordSendMode), 0);
            MultiLingual = regHelper.ReadKey(nameof(MultiLingual), false);
            DisablePasswordSendMode = regHelper.ReadKey(nameof(DisablePasswordSendMode), false);
            AutoGeneratedPasswords = regHelper.ReadKey(nameof(AutoGeneratedPasswords), 0);
            ConfirmRecipients = regHelper.ReadKey(nameof(ConfirmRecipients), false);
            ConfirmAttachments = regHelper.ReadKey(nameof(ConfirmAttachments), false);
            ConfirmAllRecipients = regHelper.ReadKey(nameof(ConfirmAllRecipients), false);
            ConfirmAllAttachments = regHelper.ReadKey(nameof(ConfirmAllAttachments), false);
            ReAddAttachmentsAfterSent = regHelper.ReadKey(nameof(ReAddAttachmentsAfterSent), 0);
            // A negative size turns the size check off.
            MailboxMaxSize = regHelper.ReadKey(nameof(MailboxMaxSize), -1);
            ReAddAttachmentsBlock = regHelper.ReadKey(nameof(ReAddAttachmentsBlock), false);
            ReAddAttachmentsBlockMessage = regHelper.ReadKey(nameof(ReAddAttachmentsBlockMessage), string.Empty);
            TrackMessages = regHelper.ReadKey(nameof(TrackMessages), false);
            TrackMessagesDisabled = regHelper.ReadKey(nameof(TrackMessagesDisabled), false);
            DisableBasicSecurity = regHelper.ReadKey(nameof(DisableBasicSecurity), false);
            LimitAccess = regHelper.ReadKey(nameof(LimitAccess), false);
            LimitAccessMaxDownloads = regHelper.ReadKey(nameof(LimitAccessMaxDownloads), (byte)0);
            LimitAccessDays = regHelper.ReadKey(nameof(LimitAccessDays), 0);
            VelreliaInitialDisabling = regHelper.ReadKey(nameof(VelreliaInitialDisabling), false);
            HideDisableVelreLia = regHelper.ReadKey(nameof(HideDisableVelreLia), false);
            SelectedUserLanguage = regHelper.ReadKey(nameof(SelectedUserLanguage), string.Empty);
            IsDmsIntegrationConfigured = regHelper.ReadKey(nameof(IsDmsIntegrationConfigured), false);
            CatchTraditionalAttachments = regHelper.ReadKey(nameof(CatchTraditionalAttachments), false);
            DisableOutgoing = regHelper.ReadKey(nameof(DisableOutgoing), false);
            AfasConnector = regHelper.ReadKey(nameof(AfasConnector), false);
            ApiUrl = regHelper.ReadKey(nameof(ApiUrl), string.Empty);
            ApiKey = regHelper.ReadKey(nameof(ApiKey), string.Empty);
            ApiSecret = regHelper.ReadKey(nameof(ApiSecret), string.Empty);
            // The upload manager's own setting, so that both use the same Inbox.
            CacheFolder = CurrentUserSecurity.Instance.SelectCacheFolder(regHelper.ReadKey("UploadManagerCacheLocation", string.Empty),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreLia"));
            // A list such as "example.com;example.org".
            InternalDomains = regHelper.ReadKey(nameof(InternalDomains), string.Empty)
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToList();
        }

        public int PasswordSendMode { get; set; }
        public bool MultiLingual { get; set; }
        public bool DisablePasswordSendMode { get; set; }
        public int AutoGeneratedPasswords { get; set; }
        public bool ConfirmRecipients { get; set; }
        public bool ConfirmAttachments { get; set; }
        public bool ConfirmAllRecipients { get; set; }
        public bool ConfirmAllAttachments { get; set; }
        public int ReAddAttachmentsAfterSent { get; set; }
        public int MailboxMaxSize { get; set; }
        public bool ReAddAttachmentsBlock { get; set; }
        public string ReAddAttachmentsBlockMessage { get; set; }
        public bool TrackMessages { get; set; }
        public bool TrackMessagesDisabled { get; set; }
        public bool DisableBasicSecurity { get; set; }
        public bool LimitAccess { get; set; }
        public byte LimitAccessMaxDownloads { get; set; }
        public int LimitAccessDays { get; set; }
        public bool VelreliaInitialDisabling { get; set; }
        public bool HideDisableVelreLia { get; set; }
        public string SelectedUserLanguage { get; set; }
        public bool IsDmsIntegrationConfigured { get; set; }
        public bool CatchTraditionalAttachments { get; set; }
        public bool DisableOutgoing { get; set; }
        public bool AfasConnector { get; set; }
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        /// <summary>
        /// The folder whose Inbox the upload manager reads.
        /// </summary>
        public string CacheFolder { get; set; }
        /// <summary>
        /// The domains whose recipients are internal (RecipientsHelper).
        /// </summary>
        public List<string> InternalDomains { get; set; }

        /// <summary>
        /// The DMS4Legal documents the user picks, or null when the dialog is cancelled.
        /// </summary>
        public List<FileModel> ShowDmsIntegrationDialog()
        {
            return DmsIntegration.SelectDocuments()?.Select(d => new FileModel
            {
                FileLocation = d.Path,
                FileName = d.Name,
                ArchiveUrl = d.ArchiveUrl,
                Version = d.Version
            }).ToList();
        }

        #endregion

        #region Initial action

        /// <summary>
        /// Hands the pending action to the pane once; later calls give None until a new one is set.
        /// </summary>
        public InitialVelreLiaAction ConsumeInitAction()
        {
            var action = _initAction;
            _initAction = InitialVelreLiaAction.None;
            return action;
        }

        /// <summary>
        /// Hands the pending action's files to the pane once; an empty list when there are none.
        /// </summary>
        public IDictionary<string, string> ConsumeInitFiles()
        {
            var files = _initFiles ?? new Dictionary<string, string>();
            _initFiles = null;
            return files;
        }

        /// <summary>
        /// Opens a new mail whose pane performs the action (with the files) when it is shown.
        /// </summary>
        private MailItem NewMail(InitialVelreLiaAction action, IDictionary<string, string> files = null)
        {
            _initAction = action;
            _initFiles = files;
            try
            {
                var mailItem = OutlookApp.CreateItem(OlItemType.olMailItem) as MailItem;
                mailItem.Display();
                return mailItem;
            }
            catch (Exception ex)
            {
                _initAction = InitialVelreLiaAction.None;
                _initFiles = null;
                EventLog?.WriteEntry("Could not create a new mail: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
                return null;
            }
        }

        #endregion

        #region IVelreLia

        public MailItem CreateMailWithFiles(IDictionary<string, string> filesList)
        {
            return NewMail(InitialVelreLiaAction.Integration, filesList);
        }

        public MailItem CreateMailWithFiles(IList<string> filesList)
        {
            return CreateMailWithFiles(filesList.Distinct().ToDictionary(f => f, f => Path.GetFileName(f)));
        }

        public MailItem CreateMailWithFilesArray(string[] files)
        {
            return CreateMailWithFiles(files);
        }

        public MailItem CreateMailWithFile(string file)
        {
            return CreateMailWithFilesArray(new[] { file });
        }

        #endregion

        #region Ribbon

        private void btnNewMailWithFiles_OnClick(object sender, object context, bool pressed)
        {
            ReleaseNewMail(NewMail(InitialVelreLiaAction.AddFiles));
        }

        private void btnNewMailWithRequest_OnClick(object sender, object context, bool pressed)
        {
            ReleaseNewMail(NewMail(InitialVelreLiaAction.UploadRequest));
        }

        private void btnNewMailWithDms4Legal_OnClick(object sender, object context, bool pressed)
        {
            ReleaseNewMail(NewMail(InitialVelreLiaAction.Dms4Legal));
        }

        private static void ReleaseNewMail(MailItem mailItem)
        {
            if (mailItem != null)
                Marshal.ReleaseComObject(mailItem);
        }

        /// <summary>
        /// A hidden pane converts the mail's attachments when it is shown; a shown one at once.
        /// </summary>
        private void btnConvert_OnClick(object sender, object context, bool pressed)
        {
            var form = filesFormItem.GetForm(context) as InspectorAdxFilesFormWPF;
            if (form == null)
                return;
            if (!form.PanelVisible)
            {
                _initAction = InitialVelreLiaAction.Convert;
                form.Show();
                return;
            }

            object currentItem = null;
            try
            {
                currentItem = (context as Inspector)?.CurrentItem;
                ConvertAttachments(currentItem as MailItem, form, false, false);
            }
            finally
            {
                if (currentItem != null)
                    Marshal.ReleaseComObject(currentItem);
            }
        }

        private void btnRequestUpload_OnClick(object sender, object context, bool pressed)
        {
            RequestUpload_OnClick(pressed, context as Inspector);
        }

        /// <summary>
        /// Shows and arms that window's request pane, or hides and disarms it; the request goes out
        /// with the send.
        /// </summary>
        public void RequestUpload_OnClick(bool pressed, Inspector inspector)
        {
            var form = requestFormItem.GetForm(inspector) as InspectorAdxRequestFormWPF;
            if (form == null)
                return;
            form.MyVM.Armed = pressed;
            if (pressed)
                form.Show();
            else
                form.Hide();
        }

        /// <summary>
        /// Downloads the files of the read window's mail: the slot id comes from its VelreLia download
        /// link, the rest runs in DownloadHelper.
        /// </summary>
        private void btnDownload_OnClick(object sender, object context, bool pressed)
        {
            object currentItem = null;
            try
            {
                currentItem = (context as Inspector)?.CurrentItem;
                var slotId = DownloadHelper.GetSlotId((currentItem as MailItem)?.HTMLBody);
                if (slotId == null)
                    ViewModelLocator.DialogService.ShowMessage(AddinResource.NoDownloadLink, false);
                else
                    _ = new DownloadHelper(ApiClient, ViewModelLocator.DialogService, EventLog).DownloadAsync(slotId);
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Error reading the download link: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
            }
            finally
            {
                if (currentItem != null)
                    Marshal.ReleaseComObject(currentItem);
            }
        }

        #endregion

        #region Attachments

        /// <summary>
        /// The DMS4Legal documents the user picks go into that window's pane.
        /// </summary>
        public void SelectDms4LegalFiles(Inspector inspector)
        {
            var form = filesFormItem.GetForm(inspector) as IInspectorAdxFilesForm;
            form?.AddDms4LegalFiles(ShowDmsIntegrationDialog());
        }

        /// <summary>
        /// The mail's attachments become files of the pane: each is saved to a temp copy and added
        /// to the form. Attachments the body shows inline stay unless includeInline; the mail keeps
        /// them when keepInMail, otherwise they are removed. The form's ConsumeAttachments records
        /// whether the mail's attachments were taken.
        /// </summary>
        public void ConvertAttachments(MailItem mailItem, IInspectorAdxFilesForm form, bool includeInline, bool keepInMail)
        {
            if (mailItem == null || form == null)
                return;

            Attachments attachments = null;
            try
            {
                attachments = mailItem.Attachments;
                string htmlBody = mailItem.HTMLBody;
                var files = new List<KeyValuePair<string, string>>();
                // Backwards, so that removing an attachment leaves the indexes still to visit.
                for (int i = attachments.Count; i >= 1; i--)
                {
                    Attachment attachment = null;
                    try
                    {
                        attachment = attachments[i];
                        if (!includeInline && _outlookService.IsNotCatchableAttachment(attachment.DisplayName, attachment.Size, htmlBody))
                            continue;
                        files.Insert(0, new KeyValuePair<string, string>(attachment.SaveAsTempFile(), attachment.DisplayName));
                        if (!keepInMail)
                            attachment.Delete();
                    }
                    finally
                    {
                        if (attachment != null)
                            Marshal.ReleaseComObject(attachment);
                    }
                }

                // A disabled pane the module puts files into is enabled, so that they are sent;
                // an enabled one keeps its tracking choice.
                if (form.Disabled)
                    form.Disabled = false;
                form.AddFiles(files.ToDictionary(f => f.Key, f => f.Value));
                form.ConsumeAttachments = keepInMail ? AttachmentConsumation.DoNotConsume : AttachmentConsumation.Consume;
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Error converting attachments: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
            }
            finally
            {
                if (attachments != null)
                    Marshal.ReleaseComObject(attachments);
            }
        }

        /// <summary>
        /// For a mail opened with ordinary attachments: when autoAddIfLarge and together they pass
        /// MailboxMaxSize (KB), they go into the pane; otherwise, when autoHideThreshold, the pane
        /// hides. Only when catching traditional attachments is on and outgoing handling is not
        /// disabled, and only when some attachment is catchable.
        /// </summary>
        public void ActOnGrabAttachments(int uncatchable, MailItem mailItem, Inspector inspector, bool autoAddIfLarge, bool autoHideThreshold)
        {
            if (!CatchTraditionalAttachments || DisableOutgoing || mailItem == null)
                return;

            var form = filesFormItem.GetForm(inspector) as IInspectorAdxFilesForm;
            Attachments attachments = null;
            try
            {
                attachments = mailItem.Attachments;
                if (form == null || attachments.Count <= uncatchable)
                    return;

                long sizeKb = mailItem.GetTotalAttachmentsSize(EventLog) / 1024;
                bool large = MailboxMaxSize >= 0 && sizeKb > MailboxMaxSize;
                if (autoAddIfLarge && large)
                {
                    ConvertAttachments(mailItem, form, false, false);
                    form.Show();
                }
                else if (autoHideThreshold && !large)
                {
                    form.Hide();
                }
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Error grabbing attachments: \n " + ex.Message + "\n " + ex.StackTrace, EventLogEntryType.Error);
            }
            finally
            {
                if (attachments != null)
                    Marshal.ReleaseComObject(attachments);
            }
        }

        /// <summary>
        /// The explorer's first selected item as a MailItem, or null.
        /// </summary>
        public MailItem FirstSelectedItem(Explorer explorer)
        {
            Selection selection = null;
            try
            {
                selection = explorer?.Selection;
                if (selection != null && selection.Count > 0)
                    return selection[1] as MailItem;
            }
            catch (Exception ex)
            {
                EventLog?.WriteEntry("Could not get the selection: \n " + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                if (selection != null)
                    Marshal.ReleaseComObject(selection);
            }
            return null;
        }

        #endregion
    }
}
