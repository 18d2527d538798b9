/*
 * View model for the password dialog. It checks the password and its confirmation as the user
 * types, scores the password's strength, and tracks how the password is to be sent. The Load
 * command seeds the dialog from add-in settings, or from earlier settings when they are passed in,
 * and can auto-generate a password. The Regenerate command makes a new one under the same policy.
 * Every read of services goes through ViewModelLocator, so those services must be resolvable
 * whenever a property or command runs.
 */
using VelreLia.AddIn.Express.VM.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelreLia.AddIn.Express.VM
{
    public class PasswordSettingsDialogVM : ViewModelBase
    {
        /// <summary>
        /// Both setters and EnableOK check against this lower bound.
        /// </summary>
        public const int MIN_PASSWORD_LENGTH = 6;
     
        private string _CurrentPassword = "";
        public string CurrentPassword
        {
            get =>  _CurrentPassword;
            set
            {
                if (_CurrentPassword != value)
                {
                    Set(ref _CurrentPassword, value);
                    // Checks run in order: too short, then mismatch, then clear any error shown.
                    // For example, "abc" shows the minimum-length message even if the confirmation
                    // is also "abc".
                    if (_CurrentPassword.Length < MIN_PASSWORD_LENGTH)
                    {
                        ErrorMessage = string.Format(ViewModelLocator.ResourceService.PWHasToBeMinNChars, MIN_PASSWORD_LENGTH);
                        ShowErrorMessage = true;
                        // ErrorMessage and ShowErrorMessage have plain private setters that raise
                        // no notification, so bindings learn of changes only through these
                        // explicit raises.
                        RaisePropertyChanged("ErrorMessage");
                        RaisePropertyChanged("ShowErrorMessage");
                    }
                    else if (CurrentPassword != ConfirmPassword)
                    {
                        ErrorMessage = ViewModelLocator.ResourceService.PasswordsDoNotMatch;
                        ShowErrorMessage = true;
                        RaisePropertyChanged("ErrorMessage");
                        RaisePropertyChanged("ShowErrorMessage");
                    }
                    else if (ShowErrorMessage)
                    {
                        ShowErrorMessage = false;
                        RaisePropertyChanged("ShowErrorMessage");
                    }

                    // Score and strength come from the password service on every change. Their
                    // setters are private and silent, so they are raised by hand below.
                    var checkResult = ViewModelLocator.PasswordService.CheckPassword(_CurrentPassword);
                    PasswordScore = checkResult.Score;
                    PasswordStrength = checkResult.Strength;

                    RaisePropertyChanged("PasswordStrength");
                    RaisePropertyChanged("PasswordScore");
                    RaisePropertyChanged("PasswordsDoNotMatch");
                    RaisePropertyChanged("EnableOK");
                }
            }
        }

        private string _ConfirmPassword = "";
        /// <summary>
        /// Runs the same validation as CurrentPassword, so a fix typed into either box updates the
        /// error. It does not rescore strength, which depends only on the first box.
        /// </summary>
        public string ConfirmPassword
        {
            get => _ConfirmPassword;
            set
            {
                if (_ConfirmPassword != value)
                {
                    Set(ref _ConfirmPassword, value);
                    RaisePropertyChanged("PasswordsDoNotMatch");

                    if (_CurrentPassword.Length < MIN_PASSWORD_LENGTH)
                    {
                        ErrorMessage = string.Format(ViewModelLocator.ResourceService.PWHasToBeMinNChars, MIN_PASSWORD_LENGTH);
                        ShowErrorMessage = true;
                        RaisePropertyChanged("ErrorMessage");
                        RaisePropertyChanged("ShowErrorMessage");
                    }
                    else if (CurrentPassword != ConfirmPassword)
                    {
                        ErrorMessage = ViewModelLocator.ResourceService.PasswordsDoNotMatch;
                        ShowErrorMessage = true;
                        RaisePropertyChanged("ErrorMessage");
                        RaisePropertyChanged("ShowErrorMessage");
                    }
                    else if (ShowErrorMessage)
                    {
                        ShowErrorMessage = false;
                        RaisePropertyChanged("ShowErrorMessage");
                    }

                    RaisePropertyChanged("EnableOK");
                }
            }
        }

        public string PasswordStrength {get; private set; }
        public int  PasswordScore { get; private set; }

        public string HelpMessage
        {
            get
            {
                // Shows the tip unless email sending is on, in which case it shows the caution
                // about recipients.
                return !_SendPasswordByEmail ? ViewModelLocator.ResourceService.Tip : ViewModelLocator.ResourceService.CautionRightRecipients;
            }
        }

        public bool ShowErrorMessage { get; private set; }

        public string ErrorMessage { get; private set; }

        private string _CopyMessage = "";
        public string CopyMessage
        {
            get => _CopyMessage;
            set => Set(ref _CopyMessage, value);
        }

        private bool _SendPasswordByEmail;
        public bool SendPasswordByEmail
        {
            get => _SendPasswordByEmail;
            set
            {
                Set(ref _SendPasswordByEmail, value);
                // HelpMessage and IsLanguageVisible are computed from the email flag, so they are
                // re-raised even when Set finds no change.
                RaisePropertyChanged("HelpMessage");
                RaisePropertyChanged("IsLanguageVisible");
            }
        }

        private bool _DoNotSendPassword;
        public bool DoNotSendPassword
        {
            get => _DoNotSendPassword;
            set
            {
                // Raises the same dependents as SendPasswordByEmail, although neither computed
                // property reads this flag.
                Set(ref _DoNotSendPassword, value);
                RaisePropertyChanged("HelpMessage");
                RaisePropertyChanged("IsLanguageVisible");
            }
        }

        public bool PasswordsDoNotMatch
        {
            get
            {
                // Two empty boxes do not count as a mismatch, so a fresh dialog shows no error.
                // "abc" against "" gives true, and "abc" against "abc" gives false.
                var emptyInitial = string.IsNullOrEmpty(_CurrentPassword) && string.IsNullOrEmpty(_ConfirmPassword);
                var equal = false;
                if (!emptyInitial)
                {
                    equal = _CurrentPassword == _ConfirmPassword;
                }

                return !emptyInitial && !equal;
            }
        }

        public IList<SupportedLanguage> Languages { get { return ViewModelLocator.LanguageService.SupportedLanguages; } }

        private SupportedLanguage _SelectedLanguage;
        public SupportedLanguage SelectedLanguage
        {
            get => _SelectedLanguage;
            set => Set(ref _SelectedLanguage, value);
        }

        public bool IsLanguageVisible
        {
            get
            {
                // The language choice shows only when the add-in is multilingual and the password
                // goes by email.
                return ViewModelLocator.AddinModuleService.MultiLingual && _SendPasswordByEmail;
            }
        }

        /// <summary>
        /// Casts the add-in's numeric setting to the enum; which kind of generation applies is
        /// decided in the commands below.
        /// </summary>
        public AutoGeneratedPassword AutoGeneratedPasswords { get { return (AutoGeneratedPassword)ViewModelLocator.AddinModuleService.AutoGeneratedPasswords; } }

        public bool EnablePasswordSendMode
        { 
            get
            {
                return !ViewModelLocator.AddinModuleService.DisablePasswordSendMode;
            }
        }

        public bool EnableOK
        {
            get
            {
                // True only for a password of at least the minimum length that matches its
                // confirmation. A null password makes the lifted comparison false, and
                // "secret"/"secret" gives true.
                return CurrentPassword?.Length >= MIN_PASSWORD_LENGTH && CurrentPassword == ConfirmPassword;
            }
        }

        private RelayCommand<PasswordSettingsModel> _LoadCommand;

        public RelayCommand<PasswordSettingsModel> LoadCommand
        {
            get
            {
                // The command is created on first access and cached. Its argument is null for a
                // new dialog, or the settings chosen earlier.
                return _LoadCommand ?? (_LoadCommand = new RelayCommand<PasswordSettingsModel>((PasswordSettingsModel initialSettings) =>
                {
                    // The language setup prefers the user's saved language code, then the customer
                    // language. If neither exists, SelectedLanguage keeps its current value.
                    var mode = (PasswordSendMode)ViewModelLocator.AddinModuleService.PasswordSendMode;
                    CopyMessage = ViewModelLocator.ResourceService.CopyToClipboard;
                    if (!string.IsNullOrEmpty(ViewModelLocator.AddinModuleService.SelectedUserLanguage))
                    {
                        SelectedLanguage = new SupportedLanguage(new CultureInfo(ViewModelLocator.AddinModuleService.SelectedUserLanguage));
                    }
                    else if (ViewModelLocator.LanguageService.CustomerLanguage != null)
                    {
                        SelectedLanguage = ViewModelLocator.LanguageService.CustomerLanguage;
                    }

                    // Mode None only selects do-not-send when choosing a mode is disabled.
                    // Otherwise both flags are left as they are.
                    if (mode == PasswordSendMode.SendByEmail)
                    {
                        SendPasswordByEmail = true;
                    }
                    else if (mode == PasswordSendMode.DoNotSend)
                    {
                        DoNotSendPassword = true;
                    }
                    else if (mode == PasswordSendMode.None && ViewModelLocator.AddinModuleService.DisablePasswordSendMode)
                    {
                        DoNotSendPassword = true;
                    }

                    // Auto-generation applies only when there are no prior settings. Passed-in
                    // settings take over the password and both send flags, overriding what the
                    // mode chose above.
                    if (ViewModelLocator.AddinModuleService.AutoGeneratedPasswords > 0 && initialSettings == null)
                    {
                        if (AutoGeneratedPasswords == AutoGeneratedPassword.Complex)
                        {
                            // C# assigns right to left: ConfirmPassword changes first and may
                            // briefly show a mismatch, then setting CurrentPassword revalidates
                            // and clears it.
                            CurrentPassword = ConfirmPassword = ViewModelLocator.PasswordService.GenerateRandomPassword();
                        }
                        else if (AutoGeneratedPasswords == AutoGeneratedPassword.Simple)
                        {
                            // The "N" format yields 32 hex digits without hyphens, and the first
                            // 16 are kept. That is well above the 6-character minimum, so EnableOK
                            // becomes true.
                            CurrentPassword = ConfirmPassword = System.Guid.NewGuid().ToString("N").Substring(0, 16);
                        }
                    }
                    else if (initialSettings != null)
                    {
                        CurrentPassword = ConfirmPassword = initialSettings.Password;
                        SendPasswordByEmail = initialSettings.SendInSeperateEmail;
                        // The two flags are set as exact opposites, so one of them is always on
                        // after loading saved settings.
                        DoNotSendPassword = !initialSettings.SendInSeperateEmail;
                    }
                }, (initialSetting) => true));        // CanCanExecute
            }
        }

        private RelayCommand _RegeneratePasswordCommand;

        public RelayCommand RegeneratePasswordCommand
        {
            get
            {
                // Regenerates under the same policy as loading. With auto-generation off, neither
                // branch runs and the password stays as it is.
                return _RegeneratePasswordCommand ?? (_RegeneratePasswordCommand = new RelayCommand(() =>
                {
                    if (AutoGeneratedPasswords == AutoGeneratedPassword.Complex)
                    {
                        CurrentPassword = ConfirmPassword = ViewModelLocator.PasswordService.GenerateRandomPassword();
                    }
                    else if (AutoGeneratedPasswords == AutoGeneratedPassword.Simple)
                    {
                        CurrentPassword = ConfirmPassword = System.Guid.NewGuid().ToString("N").Substring(0, 16);
                    }

                    // CheckBeginInvokeOnUI runs the action at once on the UI thread and otherwise
                    // queues it there, so the label reset reaches the bound view safely.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => CopyMessage = ViewModelLocator.ResourceService.CopyToClipboard);
                }, () => true));        // CanCanExecute
            }
        }
    }
}
