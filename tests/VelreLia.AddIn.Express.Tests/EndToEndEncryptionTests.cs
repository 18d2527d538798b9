using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using VelreLia.AddIn.Express.Forms;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.Model;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Crypto;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;
using VelreLia.StandIn.KeyUploader;
using VelreLia.StandIn.Server;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// The send with end-to-end encryption: the mobile number dialog (under Xvfb), the request against
    /// the server stand-in, and the pending keys handed to the key uploader stand-in.
    /// </summary>
    public sealed class EndToEndEncryptionTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own uniquely named folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "VelreLiaE2ETest-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void TheDialogAsksEachRecipientAndTakesOkOnlyWithAValidNumberInEachRowNotSkipped()
        {
            // Each address gets one row; OK stays disabled until every row that isn't skipped
            // holds a number that passes validation.
            using (var dialog = new PhoneNrEntryDialog(new[] { "anne@example.net", "bob@example.org" }))
            {
                dialog.Show();
                var rows = dialog.Rows;
                var ok = (Button)dialog.Controls["okButton"];
                Assert.Equal(new[] { "anne@example.net", "bob@example.org" }, rows.Select(r => r.EmailAddress));
                // Rows stack one below the other with OK under the last one, and the header labels
                // line up with the first row's text box and check box columns through its offsets.
                Assert.True(rows[1].Top >= rows[0].Bottom && ok.Top >= rows[1].Bottom);
                Assert.Equal(rows[0].Left + rows[0].TextboxLeftOffset, dialog.Controls["phoneHeaderLabel"].Left);
                Assert.Equal(rows[0].Left + rows[0].CheckboxLeftOffset, dialog.Controls["skipHeaderLabel"].Left);
                Assert.False(ok.Enabled);

                rows[0].Controls["phoneTextBox"].Text = "+41 79 123 45 67";
                var bobsNumber = rows[1].Controls["phoneTextBox"];
                bobsNumber.Text = "+49 12";
                // ValidatePhoneNr is called directly; "+49 12" fails it, so the box turns
                // PaleVioletRed and OK stays disabled.
                rows[1].ValidatePhoneNr();
                Assert.Equal(System.Drawing.Color.PaleVioletRed, bobsNumber.BackColor);
                Assert.False(ok.Enabled);

                // Skipping Bob leaves only Anne's valid number, so OK enables and MobileNumbers
                // holds her entry alone.
                rows[1].Skipped = true;
                Assert.True(ok.Enabled);
                Assert.Equal(new Dictionary<string, string> { ["anne@example.net"] = "+41 79 123 45 67" }, dialog.MobileNumbers);
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void TheRequestCarriesTheFileKeyEncryptedToARecipientsPublicKeyAndTheMobileNumberOfOneWithout()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var publicKey = rsa.ExportParameters(false);
                var options = new ServerOptions { Url = null, ApiKey = "e2e-key", ApiSecret = "e2e-secret" };
                options.PublicKeys["anne@example.net"] = new RSAPublicKey { N = publicKey.Modulus, E = publicKey.Exponent }.ToB64();
                // Bob has a "pending" entry instead of a key and Carl has no entry; the asserts
                // show that both are then asked for a number.
                options.PublicKeys["bob@example.org"] = "pending";
                using (var server = StandInServer.Start(options))
                {
                    Directory.CreateDirectory(_folder);
                    var source = Path.Combine(_folder, "report.pdf");
                    File.WriteAllText(source, "report");
                    var files = new Dictionary<Guid, FileModel> { [Guid.NewGuid()] = new FileModel { FileLocation = source, FileName = "report.pdf" } };
                    var recipients = new[] { "anne@example.net", "bob@example.org", "carl@example.com" }.Select(a => new RecipientsModel(a)).ToList();
                    var helper = new SendHelper(new WebApiClient(server.ApiUrl, "e2e-key", "e2e-secret"), _folder);
                    var request = SendHelper.CreateRequest(files, recipients, "Report", "DOMAIN\\user", SecuritySetting.EndToEndEncryption, null, null, null);
                    var key = SendHelper.NewFileKey();
                    IList<string> asked = null;

                    // Carl's row is skipped: he has no number.
                    var pending = helper.AddEncWithAuthRequest(request, key, addresses =>
                    {
                        asked = addresses;
                        return new Dictionary<string, string> { ["bob@example.org"] = "+41 79 123 45 67" };
                    });
                    helper.AttachmentsSendOp(request);

                    // Anne, who has a key, is not asked; Carl, with neither key nor number, is
                    // dropped from the sent recipients.
                    Assert.Equal(new[] { "bob@example.org", "carl@example.com" }, asked);
                    var sent = server.State.Slots.Values.Single().Request;
                    Assert.Equal(new[] { "anne@example.net", "bob@example.org" }, sent.RecipientEmailAddresses);
                    Assert.Equal(SendHelper.EncScheme, sent.EncScheme);
                    // The stored size is the plaintext length plus CounterSize, e.g. 6 +
                    // CounterSize for "report".
                    Assert.Equal("report".Length + SendHelper.CounterSize, sent.Files.Single().FileSize);
                    var items = sent.EncWithAuthRequest.IndividualRequests;
                    // Anne's item carries the file key RSA-encrypted to her key and no number;
                    // Bob's carries his number with the spaces removed and no key.
                    Assert.Equal(key, CryptoUtil.RSADecrypt(rsa.ExportParameters(true), items[0].KeyEncrypted));
                    Assert.False(items[0].IsMobileNumberProvided());
                    Assert.Equal("+41791234567", items[1].MobileNumber);
                    Assert.False(items[1].IsKeyProvided());
                    // Bob's key can't be delivered yet, so it comes back as a pending key that
                    // holds the same file key.
                    Assert.Equal("bob@example.org", pending.Single().Recipient);
                    Assert.Equal(key, pending.Single().SlotKey.Key);
                }
            }
        }

        [Fact]
        public void PendingKeysArriveAtTheKeyUploaderAndWithoutOneListeningTheStubGivesFalse()
        {
            // The static pipe name is swapped for unique ones and put back in finally, so the rest
            // of the process keeps the usual name.
            var pipeName = PendingKey.PendingKeyPipeName;
            try
            {
                // A pipe of this test's own, apart from a key uploader that may run on this machine.
                PendingKey.PendingKeyPipeName = "_VelreLiaKeyUploadePipe-" + Guid.NewGuid().ToString("N");
                var keysFile = Path.Combine(_folder, "PendingKeys.json");
                var slotId = Guid.NewGuid();
                var keys = new[] { new PendingKey { Recipient = "bob@example.org", SlotKey = new DownloadSlotKey { DownloadSlotId = slotId, Key = new byte[] { 1, 2, 3 } } } };
                List<PendingKey> kept = null;
                using (KeyUploaderService.Start(keysFile))
                {
                    Assert.True(new PendingKeyStub().AddPendingKey(keys));
                    var watch = Stopwatch.StartNew();
                    while (kept == null && watch.Elapsed.TotalSeconds < 30)
                    {
                        Thread.Sleep(100);
                        try
                        {
                            kept = JsonConvert.DeserializeObject<List<PendingKey>>(File.ReadAllText(keysFile));
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                Assert.Equal("bob@example.org", kept.Single().Recipient);
                Assert.Equal(slotId, kept.Single().SlotKey.DownloadSlotId);
                Assert.Equal(new byte[] { 1, 2, 3 }, kept.Single().SlotKey.Key);

                // Nothing listens on this fresh pipe name, so the stub gives up after MaxWaitTime
                // 500 and returns false.
                PendingKey.PendingKeyPipeName = "_VelreLiaKeyUploadePipe-" + Guid.NewGuid().ToString("N");
                Assert.False(new PendingKeyStub { MaxWaitTime = 500 }.AddPendingKey(keys));
            }
            finally
            {
                PendingKey.PendingKeyPipeName = pipeName;
            }
        }
    }
}
