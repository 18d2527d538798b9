using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.StandIn.Server;
using Xunit;

// WinForms under Mono (libgdiplus) fails when forms are made on several threads at once, and the forms'
// tests are in several classes: the classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// Starts the server stand-in and the add-in's module once, as the host does, with its settings
    /// written to the registry first; the values written are removed again after the start. Only the
    /// dialog service, whose implementation is WPF, is replaced (by one that records what it is asked).
    /// </summary>
    public class AddinFixture : IDisposable
    {
        public StandInServer Server { get; } = StandInServer.Start(new ServerOptions
        {
            Url = null,
            ApiKey = "addin-key",
            ApiSecret = "addin-secret",
            Languages = new List<string> { "nl-NL", "en-GB" },
            UserLanguage = "en-GB",
        });

        private readonly Dictionary<string, object> Settings = new Dictionary<string, object>
        {
            ["ApiKey"] = "addin-key",
            ["ApiSecret"] = "addin-secret",
            ["LimitAccess"] = 1,
            ["LimitAccessDays"] = 2,
            ["LimitAccessMaxDownloads"] = 7,
            ["MailboxMaxSize"] = 4,
            ["ReAddAttachmentsAfterSent"] = 2,
            ["PasswordSendMode"] = 1,
            ["InternalDomains"] = "example.com; example.org",
        };

        public AddinModule Module { get; }

        public RecordingDialogService Dialogs { get; } = new RecordingDialogService();

        public AddinFixture()
        {
            Settings["ApiUrl"] = Server.ApiUrl;
            Module = WithSettings(Settings, () =>
            {
                var module = new AddinModule();
                module.ConnectHost(null);
                return module;
            });
            SimpleIoc.Default.Unregister<IDialogService>();
            SimpleIoc.Default.Register<IDialogService>(() => Dialogs);
        }

        public void Dispose() => Server.Dispose();

        /// <summary>
        /// Runs start with the settings written to Software\VelreLia, where the module and the upload
        /// manager read them, and puts the previous values back afterwards.
        /// </summary>
        internal static T WithSettings<T>(IDictionary<string, object> settings, Func<T> start)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\VelreLia"))
            {
                var previous = settings.ToDictionary(s => s.Key, s => key.GetValue(s.Key));
                foreach (var setting in settings)
                    key.SetValue(setting.Key, setting.Value);
                try
                {
                    return start();
                }
                finally
                {
                    foreach (var value in previous)
                    {
                        if (value.Value == null)
                            key.DeleteValue(value.Key, false);
                        else
                            key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
    }

    [CollectionDefinition("Addin")]
    public class AddinCollection : ICollectionFixture<AddinFixture>
    {
    }

    /// <summary>
    /// Records the messages and questions; the files it offers and its answers are set by the test.
    /// </summary>
    public class RecordingDialogService : IDialogService
    {
        public List<string> Messages { get; } = new List<string>();
        public List<string> Questions { get; } = new List<string>();
        public string[] FilesToOpen { get; set; }
        public bool Answer { get; set; }
        public string SaveAs { get; set; }
        public string Password { get; set; }

        public void ShowMessage(string msg, bool isError, string title = null) => Messages.Add(msg);
        public bool AskBooleanQuestion(string msg, string title) { Questions.Add(msg); return Answer; }
        public string[] ShowOpenMulti(string filter, string initDir = "", string title = "") => FilesToOpen;
        public string ShowOpen(string filter, string initDir = "", string title = "") => throw new NotSupportedException();
        public string ShowSave(string filter, string initDir = "", string title = "", string fileName = "") => SaveAs;
        public PasswordSettingsDialogVM PasswordDialog { get; private set; }

        /// <summary>
        /// Loads the dialog's view model with the settings, as DialogPresenter does; the user then types Password.
        /// </summary>
        public PasswordSettingsModel ShowPasswordSettingsDialog(PasswordSettingsModel settings, bool cancelable)
        {
            PasswordDialog = ViewModelLocator.PasswordSettings;
            PasswordDialog.LoadCommand.Execute(settings);
            return new PasswordSettingsModel { Password = Password };
        }
        public bool ShowRecipientConfirmationDialog(RecipientConfirmationArgs args) => throw new NotSupportedException();
    }
}
