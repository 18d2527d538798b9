/*
 * Backs the files pane. It keeps the list of picked attachments and the access limits applied to a
 * message (expiry window, download cap), along with the security and tracking options. The
 * constructor takes defaults from IAddinModuleService when it is registered, otherwise it falls
 * back to no limits, and it then fixes the expiry window through UpdateDatetimeInternal. Commands
 * add files from a file dialog or the DMS integration dialog and remove selected ones, and each
 * change re-raises Attachments. Setting IsEnabled hands the current list to
 * IOutlookService.SwapAttachments and clears the list when disabling. The limit getters return
 * null unless LimitAccess is on.
 */
using VelreLia.AddIn.Express.VM.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace VelreLia.AddIn.Express.VM
{
    public class InspectorFilesPaneVM : ViewModelBase
    {

        #region data members

        /// <summary>
        /// Backing value for SecuritySetting; assign through the property so the password settings
        /// follow it.
        /// </summary>
        private SecuritySetting _SecuritySetting;
        //Controls if the Files Pane is enabled
        private bool _IsEnabled;
        //Controls if the Files Pane is manually enabled
        private bool _ManuallySelected = false;
        private bool _AllowDisable;
        private bool _TrackThisMessage;
        private bool _LimitAccess;
        private bool _DisableBasicSecurity;
        //Holds the expiration date time - which may be nullable
        private DateTime? _ExpirationDateTime = DateTime.Now;
        private DateTime? _MinExpirationDateTime;
        private DateTime? _MaxExpirationDateTime;
        //Hold the max downloads - which may be nullable
        private byte? _MaxFileDownloadsCount = 3;
        //How does the consumer consume the attachments.
        public AttachmentConsumation ConsumeAttachments { get; set; } = AttachmentConsumation.NotSet;

        /// <summary>
        /// Length of the expiry window; three days until UpdateDateTime replaces it.
        /// </summary>
        private TimeSpan _expirationTimeSpan = new TimeSpan(3, 0, 0, 0);
        /// <summary>
        /// Start of the expiry window, taken once when the view model is built; UpdateDateTime
        /// changes only the length, never this start.
        /// </summary>
        private DateTime _beginTime = DateTime.Now;
        #endregion

        //List of attachments - here we manually maintain a readonlycollection which maps to internal collection
        private List<FileVM> _Attachments = new List<FileVM>();

        /// <summary>
        /// SecuritySetting is assigned while _ManuallySelected is still false, so neither
        /// assignment in this constructor opens the password dialog; both leave
        /// SecurityPasswordSettings null.
        /// </summary>
        public InspectorFilesPaneVM()
        {
            SecuritySetting = SecuritySetting.Disabled;

            // Without the add-in service there are no limits: the cap is 255 and the pane starts
            // enabled with tracking on.
            if (!SimpleIoc.Default.IsRegistered<IAddinModuleService>())
            {
                LimitAccess = false;
                MaxFileDownloadsCount = byte.MaxValue;
                IsEnabled = true;
                AllowDisable = false;
                // Assigned after IsEnabled because that setter also writes TrackThisMessage.
                TrackThisMessage = true;
            }
            else
            {
                LimitAccess = ViewModelLocator.AddinModuleService.LimitAccess;
                // Configured caps below 1 are raised to 1, so 0 becomes 1 while 5 stays 5.
                MaxFileDownloadsCount = ViewModelLocator.AddinModuleService.LimitAccessMaxDownloads< 1 ? (byte)1 : ViewModelLocator.AddinModuleService.LimitAccessMaxDownloads;
                IsEnabled = !ViewModelLocator.AddinModuleService.VelreliaInitialDisabling;
                AllowDisable = !ViewModelLocator.AddinModuleService.HideDisableVelreLia;
                // Must follow IsEnabled, whose setter also writes TrackThisMessage; placing it
                // here keeps the configured value.
                TrackThisMessage = ViewModelLocator.AddinModuleService.TrackMessages;
                // UpdateDatetimeInternal below replaces this with the earlier of begin plus
                // LimitAccessDays and the window end.
                ExpirationDateTime = DateTime.Now.AddDays(ViewModelLocator.AddinModuleService.LimitAccessDays);
                DisableBasicSecurity = ViewModelLocator.AddinModuleService.DisableBasicSecurity;
                if (DisableBasicSecurity)
                {
                    // With basic security disabled the setting starts as EncryptionNoAuth, but no
                    // password is asked for since nothing is manually selected yet.
                    SecuritySetting = SecuritySetting.EncryptionNoAuth;
                }
            }

            UpdateDatetimeInternal();
        }

        /// <summary>
        /// Changes only the window length; the begin time stays at construction time. Passing null
        /// throws InvalidOperationException from Nullable.Value. Example: 7 days with
        /// LimitAccessDays 5 gives an expiry of begin plus 5 days.
        /// </summary>
        public void UpdateDateTime(TimeSpan? expirationTimeSpan)
        {
            _expirationTimeSpan = expirationTimeSpan.Value;
            UpdateDatetimeInternal();
        }

        private void UpdateDatetimeInternal()
        {
            // Example with the default 3 days: Min is begin, Max is begin plus 3 days plus one
            // tick, and the expiry is at most begin plus 3 days.
            var endTime = _beginTime.Add(_expirationTimeSpan);
            MinExpirationDateTime = _beginTime;
            MaxExpirationDateTime = endTime.AddTicks(1);
            ExpirationDateTime = GetExpiryValue(_beginTime, endTime);
        }

        public SecuritySetting SecuritySetting
        {
            get => _SecuritySetting;
            set
            {
                // The branch below runs on every assignment, even when Set finds the value
                // unchanged, so assigning EncryptionNoAuth again with ManuallySelected true
                // reopens the dialog.
                Set(ref _SecuritySetting, value);
                if (_SecuritySetting == SecuritySetting.EncryptionNoAuth)
                {
                    // The password dialog opens only for a manual selection, and its result
                    // replaces the stored settings.
                    if (_ManuallySelected)
                    {
                        SecurityPasswordSettings = SetSecurityPassword();
                    }
                    else
                    {
                        SecurityPasswordSettings = null;
                    }
                }
                else
                {
                    // Any other setting drops previously entered password settings.
                    SecurityPasswordSettings = null;
                }
            }
        }

        /// <summary>
        /// configDays 0 (or no IAddinModuleService registration) means no configured limit, so the window end is used. Otherwise the earlier
        /// of begin+configDays and endTime wins. Example: with a 3-day window, configDays 5 gives
        /// endTime and configDays 2 gives begin+2 days.
        /// </summary>
        private DateTime GetExpiryValue(DateTime beginTime, DateTime endTime)
        {
            var configDays = SimpleIoc.Default.IsRegistered<IAddinModuleService>() ? ViewModelLocator.AddinModuleService.LimitAccessDays : 0;
            if ((configDays == 0) || beginTime.AddDays(configDays) > endTime)
            {
                return endTime;
            }
            else
            {
                return beginTime.AddDays(configDays);
            }
        }

        public PasswordSettingsModel SetSecurityPassword()
        {
            // Passes the current settings back into the dialog; the second argument is true when
            // settings already exist or the setting is EncryptionNoAuth. The SecuritySetting
            // setter stores what this returns.
            return ViewModelLocator.DialogService.ShowPasswordSettingsDialog(SecurityPasswordSettings, SecurityPasswordSettings != null || (SecuritySetting == SecuritySetting.EncryptionNoAuth));
        }

        /// <summary>
        /// Plain auto-property: writes raise no PropertyChanged.
        /// </summary>
        public PasswordSettingsModel SecurityPasswordSettings { get; set; }

        /// <summary>
        /// Each read wraps the live list in a new read-only view, so callers cannot add or remove
        /// items, yet the view follows later changes. Bindings refresh only through
        /// RaisePropertyChanged("Attachments").
        /// </summary>
        public ReadOnlyCollection<FileVM> Attachments => new ReadOnlyCollection<FileVM>(_Attachments);


        public void AddAttachment(FileVM item)
        {
            // No duplicate check here, unlike SelectFilesCommand.
            _Attachments.Add(item);
            RaisePropertyChanged("Attachments");
        }

        #region properties
        //Controls if the Files Pane is enabled
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Everything after Set runs on each assignment, even an unchanged one, so repeated
                // true values call SwapAttachments again.
                Set(ref _IsEnabled, value);
                // reset attachments setting. Outlook needs to know how to handle attachments at the time 
                // of sending the message. This will get updated when the message is sent.
                if (_IsEnabled)
                {
                    ConsumeAttachments = AttachmentConsumation.NotSet;
                }

                if (SimpleIoc.Default.IsRegistered<IOutlookService>())
                {
                    // The FileModel snapshot is taken before the list is cleared below, so on
                    // disable the service receives the files being removed; the first argument is
                    // true when disabling.
                    ViewModelLocator.OutlookService.SwapAttachments(!IsEnabled, _Attachments.Select(f => new FileModel() { FileLocation = f.FileLocation, FileName = f.FileName, ArchiveUrl = f.ArchiveUrl, Version = f.Version}).ToList());
                }

                if (!_IsEnabled)
                {
                    // value is false here, so tracking is turned off along with the list.
                    TrackThisMessage = value;
                    _Attachments.Clear();
                }
                else
                {
                    // Tracking returns to the configured value, or true when no add-in service is
                    // registered.
                    TrackThisMessage = !SimpleIoc.Default.IsRegistered<IAddinModuleService>() || ViewModelLocator.AddinModuleService.TrackMessages;
                }

                // Raised in both branches because the disable branch empties the list.
                RaisePropertyChanged("Attachments");
            }
        }


        /// <summary>
        /// Read by the SecuritySetting setter; set it before changing SecuritySetting for the
        /// password dialog to appear.
        /// </summary>
        public bool ManuallySelected
        {
            get { return _ManuallySelected; }
            set { Set(ref _ManuallySelected, value); }
        }

        public bool AllowDisable
        {
            get
            {
                return _AllowDisable;
            }
            set
            {
                Set(ref _AllowDisable, value);
            }
        }

        public bool TrackThisMessage
        {
            get
            {
                return _TrackThisMessage;
            }
            set
            {
                Set(ref _TrackThisMessage, value);
            }
        }

        public bool LimitAccess
        {
            get
            {
                return _LimitAccess;
            }
            set
            {
                // The four limit getters depend on _LimitAccess, so they are re-announced even
                // though their stored values did not change.
                Set(ref _LimitAccess, value);
                //Raise property notifications
                RaisePropertyChanged("ExpirationDateTime");
                RaisePropertyChanged("MaxFileDownloadsCount");
                RaisePropertyChanged("MinExpirationDateTime");
                RaisePropertyChanged("MaxExpirationDateTime");
            }
        }

        public bool DisableBasicSecurity
        {
            get
            {
                return _DisableBasicSecurity;
            }
            set
            {
                Set(ref _DisableBasicSecurity, value);
            }
        }

        public DateTime? ExpirationDateTime
        {
            get
            {
                // The stored date is kept while access is unlimited, so turning LimitAccess back
                // on shows the earlier value again.
                if (_LimitAccess)
                    return _ExpirationDateTime;

                return null;
            }
            set
            {
                Set(ref _ExpirationDateTime, value);
            }
        }

        public DateTime? MinExpirationDateTime
        {
            get
            {
                if (_LimitAccess)
                    return _MinExpirationDateTime;

                return null;
            }
            set
            {
                Set(ref _MinExpirationDateTime, value);
            }
        }

        public DateTime? MaxExpirationDateTime
        {
            get
            {
                if (_LimitAccess)
                    return _MaxExpirationDateTime;

                return null;
            }
            set
            {
                Set(ref _MaxExpirationDateTime, value);
            }
        }

        public byte? MaxFileDownloadsCount
        {
            get
            {
                // Same rule as ExpirationDateTime: null unless access is limited, and the stored
                // count is kept.
                if (_LimitAccess)
                    return _MaxFileDownloadsCount;

                return null;
            }
            set
            {
                Set(ref _MaxFileDownloadsCount, value);
            }
        }
        #endregion

        #region bindings

        GalaSoft.MvvmLight.Command.RelayCommand _RemoveSelectedAttachmentsCommand;
        /// <summary>
        /// Remove the selected attachments aka items
        /// </summary>
        public RelayCommand RemoveSelectedAttachmentsCommand
        {
            get
            {
                // Created on first read and cached; CanExecute returns true, so the command stays
                // enabled.
                if (_RemoveSelectedAttachmentsCommand == null)
                {
                    _RemoveSelectedAttachmentsCommand = new RelayCommand(() =>
                    {
                        //we display a message saying that no item is selected in the dialog
                        if (!_Attachments.Any(a => a.IsSelected))
                        {
                            ViewModelLocator.DialogService.ShowMessage("Please select one or more items to remove.", false);
                            return;
                        }
                        else
                        {
                            // Removes every selected entry in one pass, then re-announces the
                            // list.
                            _Attachments.RemoveAll(a => a.IsSelected);
                            RaisePropertyChanged("Attachments");
                        }
                            
                    }
                    , () =>
                    {
                        return true;
                    });
                }
                return _RemoveSelectedAttachmentsCommand;
            }
        }

        GalaSoft.MvvmLight.Command.RelayCommand _SelectFilesCommand;
        /// <summary>
        /// Show the file selection dialog
        /// </summary>
        public RelayCommand SelectFilesCommand
        {
            get
            {
                if (_SelectFilesCommand == null)
                {
                    _SelectFilesCommand = new RelayCommand(() =>
                    {
                        // Null or an empty array means nothing was picked, and the command then
                        // does nothing.
                        string[] files = ViewModelLocator.DialogService.ShowOpenMulti(null, null, "Select files");
                        if (files != null && files.Length > 0)
                        {
                            // The size check runs only for setting 2, and it sums the files
                            // already attached and the newly picked ones. These are added only
                            // after it passes or the user agrees.
                            if (ViewModelLocator.AddinModuleService.ReAddAttachmentsAfterSent == 2)
                            {
                                if (!CheckForSizeLimits(files))
                                    return;
                            }

                            foreach (string file in files)
                            {
                                //dont add files you already added, silently ignoring duplicates selected in file dialog
                                if(!_Attachments.Any(att=>att.FileLocation == file))
                                {
                                    _Attachments.Add(new FileVM(file));
                                }
                            }

                            RaisePropertyChanged("Attachments");

                            // Picked files enable a disabled pane.
                            if (!IsEnabled)
                            {
                                // Runs after the files are added, so the setter hands them to
                                // SwapAttachments and restores tracking.
                                IsEnabled = true;
                            }
                        }
                    }, () =>
                    {
                        return true;
                    });
                }
                return _SelectFilesCommand;
            }
        }

        GalaSoft.MvvmLight.Command.RelayCommand<List<FileModel>> _AddDms4LegalFilesCommand;
        /// <summary>
        /// Adds the DMS4Legal files already picked, or without any shows the DMS4Legal dialog
        /// </summary>
        public RelayCommand<List<FileModel>> AddDms4LegalFilesCommand
        {
            get
            {
                if (_AddDms4LegalFilesCommand == null)
                {
                    _AddDms4LegalFilesCommand = new RelayCommand<List<FileModel>>((List<FileModel> picked) =>
                    {
                        // A non-null argument is used as given; only null opens the integration
                        // dialog, and a null result from it leaves everything unchanged.
                        List<FileModel> files = picked ?? ViewModelLocator.AddinModuleService.ShowDmsIntegrationDialog();
                        if (files != null)
                        {
                            // IsEnabled is set before the files are added, so the list passed to
                            // SwapAttachments in that setter does not yet include them; entries
                            // are added without a duplicate check.
                            IsEnabled = true;
                            _Attachments.AddRange(files.Select(f => new FileVM(f)));
                            RaisePropertyChanged("Attachments");
                        }
                    }, (picked) =>
                    {
                        return true;
                    });
                }
                return _AddDms4LegalFilesCommand;
            }
        }

        public bool IsDMSConfigured
        {
            get
            {
                // Read from the add-in service on every get; no change notification is raised for
                // it.
                return (ViewModelLocator.AddinModuleService.IsDmsIntegrationConfigured);
            }
        }

        public bool TrackMessagesDisabled
        {
            get
            {
                return (ViewModelLocator.AddinModuleService.TrackMessagesDisabled);
            }
        }

        /// <summary>
        /// Sums whole kilobytes per file, attached or picked (a picked file already attached counts
        /// once), truncating each one, so 1500 bytes counts as 1 KB. FileInfo.Length throws
        /// FileNotFoundException if an attached path no longer exists.
        /// Returns true when the selection may proceed.
        /// </summary>
        bool CheckForSizeLimits(string[] files)
        {
            int intSize = 0;
            // Union drops paths that appear both attached and picked, using exact string
            // comparison, so each such file counts once.
            foreach (string location in _Attachments.Select(a => a.FileLocation).Union(files))
            {
                var fileInfo = new FileInfo(location);
                var lengthByte = fileInfo.Length;
                // Integer division truncates per file: 1500 bytes adds 1 KB, 1000 bytes adds 0.
                var intKb = lengthByte / 1024;
                intSize += (int)intKb;
            }

            // A negative MailboxMaxSize turns the check off; otherwise the limit is compared
            // against the KB total.
            if (ViewModelLocator.AddinModuleService.MailboxMaxSize >= 0)
            {
                if (intSize > ViewModelLocator.AddinModuleService.MailboxMaxSize)
                {
                    // Converts the KB total back to bytes for display. Example: limit 10240 and
                    // total 12000 KB give 12,288,000 bytes, shown as 11 MB.
                    int intBytes = (intSize * 1024);
                    // Blocking shows the message and refuses the selection; otherwise the user's
                    // yes/no answer decides.
                    if (ViewModelLocator.AddinModuleService.ReAddAttachmentsBlock)
                    {
                        string strMsg;
                        // An empty configured message is passed as String.Empty, so the format
                        // still gets both arguments.
                        if (String.IsNullOrWhiteSpace(ViewModelLocator.AddinModuleService.ReAddAttachmentsBlockMessage))
                        {
                            strMsg = String.Format(ViewModelLocator.ResourceService.ReAddBlockedText, CalcHumanFileSize(intBytes), String.Empty);
                        }
                        else
                        {
                            strMsg = String.Format(ViewModelLocator.ResourceService.ReAddBlockedText, CalcHumanFileSize(intBytes), ViewModelLocator.AddinModuleService.ReAddAttachmentsBlockMessage);
                        }

                        ViewModelLocator.DialogService.ShowMessage(strMsg, true, ViewModelLocator.ResourceService.ReAddOverSizeTitle);

                        return false;
                    }
                    else
                    {
                        string strMsg = string.Format(ViewModelLocator.ResourceService.ReAddOverSizeText, CalcHumanFileSize(intBytes));
                        return ViewModelLocator.DialogService.AskBooleanQuestion(strMsg, ViewModelLocator.ResourceService.ReAddOverSizeTitle);
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        static string CalcHumanFileSize(long FileSize)
        {
            string mFileSize;

            try
            {
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                int order = 0;
                // FileSize is a long, so each step truncates: 1536 bytes becomes 1 and prints as 1
                // KB. The loop stops at TB.
                while (FileSize >= 1024 && order + 1 < sizes.Length)
                {
                    order++;
                    FileSize = FileSize / 1024;
                }

                mFileSize = string.Format("{0:0.##} {1}", FileSize, sizes[order]);
            }
            catch (Exception)
            {
                // Falls back to the plain number if formatting throws.
                mFileSize = FileSize.ToString();
            }

            return mFileSize;
        }
        #endregion

    }
}
