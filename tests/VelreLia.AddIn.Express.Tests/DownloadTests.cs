using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.Model;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Shared.Net.ModelAPI;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// A received mail's download, as the read window's button runs it (the slot id from the mail's
    /// download link, the module's ApiClient and dialog service), of files the add-in sent and the upload
    /// manager uploaded to the server stand-in.
    /// </summary>
    [Collection("Addin")]
    public sealed class DownloadTests : IDisposable
    {
        private const string Password = "Tr0ub4dor&3";
        private readonly AddinFixture _addin;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "VelreLiaDownloadTest-" + Guid.NewGuid().ToString("N"));
        private readonly DownloadHelper _download;
        private readonly List<AttachmentsSendOpRequestFile> _sent = new List<AttachmentsSendOpRequestFile>();

        public DownloadTests(AddinFixture addin)
        {
            _addin = addin;
            Directory.CreateDirectory(Path.Combine(_folder, "saved"));
            _download = new DownloadHelper(addin.Module.ApiClient, ViewModelLocator.DialogService);
            addin.Dialogs.Password = Password;
            addin.Dialogs.Messages.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Source(string name, int size) => SendTests.Source(_folder, name, size);

        /// <summary>
        /// Sends the files as the add-in does and gives the slot id of the link the sent mail carries;
        /// their jobs wait in the Inbox until Upload.
        /// </summary>
        private string Send(SecuritySetting security, byte? maxDownloads, params string[] sources)
        {
            var helper = new SendHelper(_addin.Module.ApiClient, _folder);
            var files = sources.ToDictionary(p => Guid.NewGuid(), p => new FileModel { FileLocation = p, FileName = Path.GetFileName(p) });
            var request = SendHelper.CreateRequest(files, new List<RecipientsModel> { new RecipientsModel("anne@example.net") }, "Files", "DOMAIN\\user",
                security, new PasswordSettingsModel { Password = Password }, null, maxDownloads);
            // End to end: a new key, and a mobile number for the recipient, who has no public key.
            var key = security == SecuritySetting.EndToEndEncryption ? SendHelper.NewFileKey() : null;
            if (key != null)
                helper.AddEncWithAuthRequest(request, key, addresses => addresses.ToDictionary(a => a, a => "+41 79 123 45 67"));
            var response = helper.AttachmentsSendOp(request);
            key = security == SecuritySetting.EncryptionNoAuth ? SendHelper.DeriveKey(Password, request.Salt) : key;
            _sent.AddRange(helper.QueueUploads(request, response, files, key));
            return DownloadHelper.GetSlotId("<html><body>" + string.Format(AddinResource.DownloadLinkText, response.DownloadSlots.First().SlotURL) + "</body></html>");
        }

        /// <summary>
        /// The upload manager takes the waiting jobs as it starts and uploads them.
        /// </summary>
        private void Upload()
        {
            SendTests.StartUploadManager(_addin.Server.ApiUrl, "addin-key", "addin-secret", _folder);
            SendTests.WaitFor(() => _sent.All(f => _addin.Server.State.ReadFile(f.Id) != null));
        }

        /// <summary>
        /// Downloads with the test's thread as the UI thread, pumping its messages until the download
        /// ends, as the button's click runs on Outlook's: the dialog's updates come back to it. Gives
        /// the dialog's last text.
        /// </summary>
        private AttachmentSaveResultStatus Download(string slotId, out string dialogText)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                var download = _download.DownloadAsync(slotId);
                while (!download.IsCompleted)
                    Application.DoEvents();
                var dialog = _download.Downloads.FirstOrDefault()?.DownloadForm;
                dialogText = dialog?.DownloadText;
                dialog?.Dispose();
                return download.Result;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void PlainAndEncryptedFilesComeBackEqualToTheirSources()
        {
            var plain = Source("plain.txt", 3000);
            var secrets = new[] { Source("secret.bin", 1048576 + 1000), Source("notes.txt", 500) };
            var plainSlot = Send(SecuritySetting.Disabled, null, plain);
            var secretSlot = Send(SecuritySetting.EncryptionNoAuth, null, secrets);
            Upload();

            // Saved over a longer file already there.
            _addin.Dialogs.SaveAs = Source(Path.Combine("saved", "copy.txt"), 5000);
            Assert.Equal(AttachmentSaveResultStatus.Ok, Download(plainSlot, out var text));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(_addin.Dialogs.SaveAs));
            Assert.Equal("Download 'copy.txt' completed.", text);

            _addin.Dialogs.SaveAs = Path.Combine(_folder, "saved", "secret.bin");
            Assert.Equal(AttachmentSaveResultStatus.Ok, Download(secretSlot, out text));
            // The password dialog opened empty, with no error shown.
            Assert.Equal("", _addin.Dialogs.PasswordDialog.CurrentPassword);
            Assert.False(_addin.Dialogs.PasswordDialog.ShowErrorMessage);
            foreach (var secret in secrets)
                Assert.Equal(File.ReadAllBytes(secret), File.ReadAllBytes(Path.Combine(_folder, "saved", Path.GetFileName(secret))));
            Assert.All(_download.Downloads, d => Assert.True(d.Saved));
            Assert.Equal("Download files completed.", text);
            Assert.Empty(_addin.Dialogs.Messages);
        }

        [Fact]
        public void AnEndToEndSendIsNotDownloadedAndTheUserIsTold()
        {
            var slotId = Send(SecuritySetting.EndToEndEncryption, null, Source("contract.pdf", 2000));
            Upload();
            _addin.Dialogs.SaveAs = Path.Combine(_folder, "saved", "contract.pdf");

            Assert.Equal(AttachmentSaveResultStatus.Failed, Download(slotId, out _));
            Assert.Equal(AddinResource.DownloadEndToEnd, _addin.Dialogs.Messages.Single());
            Assert.False(File.Exists(_addin.Dialogs.SaveAs));
        }

        [Fact]
        public void BlockedAndUsedUpSlotsGiveTheirStatusAndDownloadNothing()
        {
            var source = Source("report.pdf", 2000);
            _addin.Dialogs.SaveAs = Path.Combine(_folder, "saved", "report.pdf");
            var slotId = Send(SecuritySetting.Disabled, 1, source);
            var blockedSlot = Send(SecuritySetting.Disabled, null, source);
            Upload();
            Assert.Equal(AttachmentSaveResultStatus.Ok, Download(slotId, out _));
            File.Delete(_addin.Dialogs.SaveAs);

            Assert.Equal(AttachmentSaveResultStatus.Failed, Download(slotId, out _));
            Assert.Equal(CloudFileStatus.Maxed, _download.Status);
            Assert.Equal(AddinResource.DownloadMaxed, _addin.Dialogs.Messages.Single());

            _addin.Module.ApiClient.BlockSlotAsync(blockedSlot).Wait();
            Assert.Equal(AttachmentSaveResultStatus.Failed, Download(blockedSlot, out _));
            Assert.Equal(CloudFileStatus.Blocked, _download.Status);
            Assert.Equal(AddinResource.DownloadBlocked, _addin.Dialogs.Messages.Last());
            Assert.Empty(_download.Downloads);
            Assert.False(File.Exists(_addin.Dialogs.SaveAs));
        }
    }
}
