using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Moq;
using Newtonsoft.Json;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Crypto;
using VelreLia.Desktop.Uploader.Managers;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.StandIn.Server;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// What the send computes, against the server stand-in started in-process and the upload manager
    /// as the tray program runs it, listening on its pipe and reading the cache folder the add-in writes.
    /// </summary>
    [Collection("Addin")]
    public sealed class SendTests : IDisposable
    {
        private const string Key = "send-key", Secret = "send-secret";
        private readonly StandInServer _server = StandInServer.Start(new ServerOptions { Url = null, ApiKey = Key, ApiSecret = Secret });
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "VelreLiaSendTest-" + Guid.NewGuid().ToString("N"));
        private readonly SendHelper _helper;
        private readonly List<RecipientsModel> _recipients = new List<RecipientsModel> { new RecipientsModel("anne@example.net"), new RecipientsModel("bob@example.org") };

        public SendTests()
        {
            Directory.CreateDirectory(_folder);
            // The helper writes its queued jobs under this folder, and the tests read them back
            // from there.
            _helper = new SendHelper(new WebApiClient(_server.ApiUrl, Key, Secret), _folder);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private string Source(string name, int size) => Source(_folder, name, size);

        /// <summary>
        /// A file of size random bytes (the same for the same size) in folder.
        /// </summary>
        internal static string Source(string folder, string name, int size)
        {
            var path = Path.Combine(folder, name);
            var bytes = new byte[size];
            // Seeding the generator with the size makes two files of the same size identical in
            // content.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static Dictionary<Guid, FileModel> Files(params string[] paths)
        {
            // Each file is keyed by a fresh Guid, and its FileName is the last segment of its
            // path.
            return paths.ToDictionary(p => Guid.NewGuid(), p => new FileModel { FileLocation = p, FileName = Path.GetFileName(p) });
        }

        /// <summary>
        /// The upload manager as UploaderForm makes it, with the settings it reads from the registry
        /// pointing at the stand-in and this test's cache folder (the previous values are put back).
        /// </summary>
        internal static UploadManager StartUploadManager(string apiUrl, string apiKey, string secret, string folder)
        {
            // Under Mono the pool maximum that UploadManager sets would starve its synchronous WebClient
            // calls; a higher minimum makes Mono keep the pool larger.
            ThreadPool.SetMinThreads(16, 16);
            var settings = new Dictionary<string, object> { ["ApiUrl"] = apiUrl, ["ApiKey"] = apiKey, ["ApiSecret"] = secret, ["UploadManagerCacheLocation"] = folder };
            return AddinFixture.WithSettings(settings, () => new UploadManager());
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is polled every 100 ms, and a TimeoutException is thrown once 60
            // seconds pass.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > 60)
                    throw new TimeoutException("condition not met in time");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void FilesGoFirstThenAnArmedRequestAndNothingWithOutgoingDisabled()
        {
            // The first argument set to true gives Traditional whatever the others are. Otherwise,
            // the second set to true with the third and fourth also true gives WithFiles. The
            // second set to false with the others true gives WithRequest. The second set to true
            // with the third and fourth false gives Traditional.
            Assert.Equal(SendMethod.WithFiles, SendHelper.GetSendMethod(false, true, true, true));
            Assert.Equal(SendMethod.WithRequest, SendHelper.GetSendMethod(false, false, true, true));
            Assert.Equal(SendMethod.Traditional, SendHelper.GetSendMethod(false, true, false, false));
            Assert.Equal(SendMethod.Traditional, SendHelper.GetSendMethod(true, true, true, true));
        }

        [Fact]
        public void SentFilesGoToTheInboxAndTheUploadManagerStoresThemTheEncryptedOneUnderTheKeyOfPasswordAndSalt()
        {
            // Encrypted under a password, while the upload manager doesn't run: its job waits in the Inbox.
            var secret = Source("secret.bin", 1048576 + 1000);
            var files = Files(secret);
            var password = new PasswordSettingsModel { Password = "Tr0ub4dor&3", SendInSeperateEmail = true, PwEmailLangCode = "en-US" };
            var request = SendHelper.CreateRequest(files, _recipients, "Secret", "DOMAIN\\user", SecuritySetting.EncryptionNoAuth, password, null, 3);
            Assert.Equal(SendHelper.EncScheme, request.EncScheme);
            Assert.Equal(password.Password, request.Password);
            // The size sent to the server counts 16 bytes more than the source. Those are the
            // counter that the stored file carries at its end, as the decryption at the end of
            // this test relies on.
            Assert.Equal(1048576 + 1000 + 16, request.Files[0].FileSize);
            Assert.Equal(2, request.Files[0].NumberOfParts);
            Assert.Equal("secret.bin", request.Files[0].HumanFileName);

            var key = SendHelper.DeriveKey(password.Password, request.Salt);
            // QueueUploads registers the files with the server's reply and writes one Inbox job
            // for each file. Single asserts that exactly one file came back.
            var encrypted = _helper.QueueUploads(request, _helper.AttachmentsSendOp(request), files, key).Single();
            // The password goes by e-mail: the server has one mail with it for each recipient.
            Assert.Equal(_recipients.Select(r => r.Address), _server.State.PasswordEmails.Select(m => m.Address));
            Assert.All(_server.State.PasswordEmails, m => Assert.Equal(("Tr0ub4dor&3", "en-US"), (m.Password, m.Language)));
            // The job is named by the file's id. It holds the key and the plain source's path, so
            // the encryption happens when the upload manager uploads the file.
            var job = JsonConvert.DeserializeObject<FileItemToUpload>(File.ReadAllText(Path.Combine(_folder, "Inbox", $"{encrypted.Id}.json")));
            Assert.Equal(key, job.Key);
            Assert.Equal(secret, job.FileLocation);

            // Plain, with the upload manager running: the signal on its pipe makes it read the Inbox.
            var uploadManager = StartUploadManager(_server.ApiUrl, Key, Secret, _folder);
            var plain = Source("plain.txt", 1000);
            files = Files(plain);
            request = SendHelper.CreateRequest(files, _recipients, "Plain", "DOMAIN\\user", SecuritySetting.Disabled, null, null, null);
            // Without encryption no salt is made, and no key is passed when queueing.
            Assert.Null(request.Salt);
            var sent = _helper.QueueUploads(request, _helper.AttachmentsSendOp(request), files, null).Single();

            WaitFor(() => _server.State.ReadFile(sent.Id) != null && _server.State.ReadFile(encrypted.Id) != null);
            Assert.Equal(File.ReadAllBytes(plain), _server.State.ReadFile(sent.Id));
            var stored = _server.State.ReadFile(encrypted.Id);
            // The salt is read back from the server's slot for the encrypted request, which is
            // identified by its subject.
            var salt = _server.State.Slots.Values.Single(s => s.Request.Subject == "Secret").Request.Salt;
            // The key is PBKDF2 over the password, with the salt's ASCII bytes, 3000 iterations
            // and a 32-byte output. Matching the key used by the uploader shows that DeriveKey
            // agrees with this derivation.
            var derivedKey = new Rfc2898DeriveBytes(password.Password, Encoding.ASCII.GetBytes(salt), 3000).GetBytes(32);
            var decrypted = new byte[stored.Length - 16];
            // The last 16 stored bytes are the initial counter. In counter mode, applying the same
            // keystream again decrypts, so Encrypt serves here to recover the plain bytes.
            CryptoUtil.Encrypt(new AesCounterMode(derivedKey, stored.Skip(decrypted.Length).ToArray()), stored, 0, decrypted.Length, decrypted, 0);
            Assert.Equal(File.ReadAllBytes(secret), decrypted);
        }
        [Fact]
        public void AFileTagAndAnAddressTheServerRefusesLeaveTheRequestAndOnlyTheAcceptedFileIsQueued()
        {
            // This server of its own refuses two of the three addresses and every .exe file.
            using (var server = StandInServer.Start(new ServerOptions { Url = null, ApiKey = Key, ApiSecret = Secret,
                RejectedAddresses = { "bob@example.org", "carl@example.org" }, RejectedExtensions = { ".exe" } }))
            {
                // The helper shares the test's folder, so the Inbox check below sees only what
                // this test queued.
                var helper = new SendHelper(new WebApiClient(server.ApiUrl, Key, Secret), _folder);
                var files = Files(Source("report.pdf", 2000), Source("setup.exe", 3000));
                // RecipientsHelper lower-cases the addresses; the mail holds them as typed.
                var typed = new[] { "anne@example.net", "Bob@Example.org", "carl@example.org" };
                var request = SendHelper.CreateRequest(files, typed.Select(a => new RecipientsModel(a.ToLower())).ToList(), "Refused", "DOMAIN\\user", SecuritySetting.Disabled, null, null, null);
                var response = helper.AttachmentsSendOp(request);
                Assert.True(response.HasRejectedItems);

                // The mail's recipients: the two refused ones in a row, one in mixed case.
                var recipients = new List<Recipient>();
                foreach (var address in typed)
                {
                    // Delete removes the mock from the list, just as a deleted Outlook recipient
                    // leaves the collection and shifts the recipients after it.
                    var recipient = new Mock<Recipient>();
                    recipient.Setup(r => r.AddressEntry.Address).Returns(address);
                    recipient.Setup(r => r.Delete()).Callback(() => recipients.Remove(recipient.Object));
                    recipients.Add(recipient.Object);
                }
                var mail = new Mock<MailItem>();
                mail.Setup(m => m.Recipients.Count).Returns(() => recipients.Count);
                // Outlook collections are indexed from 1, so index i maps to list position i - 1.
                mail.Setup(m => m.Recipients[It.IsAny<object>()]).Returns((object i) => recipients[(int)i - 1]);
                var filesList = files.Values.ToList();
                var hashList = files.ToDictionary(f => f.Key, f => (object)f.Value);
                // FilterContent trims the request, the mail's recipients and the file list to what
                // the server accepted. The refused address in mixed case is matched, and so is the
                // one right after it.
                MailItemHelper.FilterContent(request, response, mail.Object, filesList, hashList);

                Assert.Equal(new[] { "anne@example.net" }, request.RecipientEmailAddresses);
                Assert.Equal(new[] { "anne@example.net" }, recipients.Select(r => r.AddressEntry.Address));
                Assert.Equal(new[] { "report.pdf" }, request.Files.Select(f => f.HumanFileName));
                Assert.Equal(new[] { "report.pdf" }, filesList.Select(f => f.FileName));
                var sent = helper.QueueUploads(request, response, files, null).Single();
                Assert.Equal("report.pdf", sent.HumanFileName);
                // The Inbox holds exactly one job, named by the accepted file's id.
                Assert.Equal(new[] { $"{sent.Id}.json" }, Directory.GetFiles(Path.Combine(_folder, "Inbox")).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void AnUploadRequestGivesEachRecipientTheLinkOfItsOwnSlot()
        {
            // The result maps each recipient's address to its upload link.
            var links = _helper.RequestUploads(_recipients, "me@example.com", "Please send the signed contract", "Contract");

            var uploadRequest = _server.State.UploadRequests.Single();
            // The server receives only a hash of the requester's address, made by EmailHasher.
            Assert.Equal(EmailHasher.Hash(new MailAddress("me@example.com")), uploadRequest.ClientHash);
            Assert.Equal(_recipients.Select(r => r.Address), links.Keys);
            // Each recipient gets a different link.
            Assert.Equal(2, links.Values.Distinct().Count());
            foreach (var link in links)
                Assert.Equal(EmailHasher.Hash(new MailAddress(link.Key)), uploadRequest.Slots.Single(s => s.SlotURL == link.Value).UploaderHash);
        }
    }
}
