using VelreLia.AddIn.Express.VM;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace VelreLia.AddIn.Express.Views
{
    /// <summary>
    /// Interaction logic for PasswordSettingsDialog.xaml
    /// </summary>
    public partial class PasswordSettingsDialog : Window
    {
        private RelayCommand _CopyToClipboardCommand;
        private PasswordSettingsDialogVM MyVM => (PasswordSettingsDialogVM)this.DataContext;

        /// <summary>
        /// The settings argument is not read here; the caller loads them through the view model's
        /// LoadCommand.
        /// </summary>
        public PasswordSettingsDialog(VelreLia.AddIn.Express.VM.Model.PasswordSettingsModel settings, bool cancelable)
        {
            InitializeComponent();
            this.DataContext = ViewModelLocator.PasswordSettings;
            // A non-cancelable dialog can only be left through OK, which demands a send choice.
            this.CancelButton.IsEnabled = cancelable;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Registered before the base call so DPI scaling is in place before the window first
            // shows.
            DialogDpiChangeHelper.ScaleOnDpiChange(this);
            base.OnSourceInitialized(e);
        }
        /// <summary>
        /// Gets a relay command that copies the current password to the clipboard.
        /// </summary>
        public RelayCommand CopyToClipboardCommand
        {
            get
            {
                return _CopyToClipboardCommand
                    ?? (_CopyToClipboardCommand = new RelayCommand(
                        () =>
                        {
                            // Clipboard.SetText must run on an STA thread and throws if
                            // CurrentPassword is null.
                            Clipboard.SetText(MyVM.CurrentPassword);
                            // Shows the copied message, then after about 900 ms restores the
                            // button caption; both updates go back through the UI dispatcher
                            // because the continuation runs on a pool thread.
                            System.Threading.Tasks.Task.Run(() =>
                             {
                                 GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                 {
                                     MyVM.CopyMessage = ViewModelLocator.ResourceService.CopiedToClipboard;
                                 });
                             })
                                .ContinueWith(t =>
                                {
                                    System.Threading.Thread.Sleep(900);
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        MyVM.CopyMessage = ViewModelLocator.ResourceService.CopyToClipboard;
                                    });
                                });
                        },
                        () => { return true; }));
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK is refused until one of the two send options is chosen.
            if (!MyVM.DoNotSendPassword && !MyVM.SendPasswordByEmail)
            {
                ViewModelLocator.DialogService.ShowMessage(ViewModelLocator.ResourceService.SHarePW, true);
            }
            else
            {
                // A selected language is saved to the registry and to the add-in service before
                // the dialog closes with a true result.
                if (MyVM.SelectedLanguage != null)
                {
                    WriteRegKey("SelectedUserLanguage", MyVM.SelectedLanguage.Code);
                    ViewModelLocator.AddinModuleService.SelectedUserLanguage = MyVM.SelectedLanguage.Code;
                }
                this.DialogResult = true;
                this.Close();
            }
        }
        /// <summary>
        /// Writes to the 32-bit registry view under HKCU so 32- and 64-bit hosts share one value.
        /// Returns false if the key is missing, the value is null, or any error occurs; the keys
        /// are closed on every path.
        /// </summary>
        public bool WriteRegKey(string name, object value)
        {
            Microsoft.Win32.RegistryKey baseKey = null;
            Microsoft.Win32.RegistryKey velreLiaKey = null;
            try
            {
                baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
                velreLiaKey = baseKey.OpenSubKey(@"Software\VelreLia", true);
                if (velreLiaKey != null && value != null)
                {
                    velreLiaKey.SetValue(name, value);
                    velreLiaKey.Close();

                    baseKey.Close();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                velreLiaKey?.Close();
                baseKey?.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
