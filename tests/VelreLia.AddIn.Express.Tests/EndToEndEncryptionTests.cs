using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using VelreLia.AddIn.Express.Forms;
using VelreLia.AddIn.Express.Model;
using VelreLia.Shared.Net.ModelAPI;
using VelreLia.StandIn.KeyUploader;
using Xunit;

// WinForms under Mono (libgdiplus) fails when forms are made on several threads at once, and the forms'
// tests are in several classes: the classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// The send with end-to-end encryption: the mobile number dialog (under Xvfb), the request against
    /// the server stand-in, and the pending keys handed to the key uploader stand-in.
    /// </summary>
    public sealed class EndToEndEncryptionTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "VelreLiaE2ETest-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void TheDialogAsksEachRecipientAndTakesOkOnlyWithAValidNumberInEachRowNotSkipped()
        {
            using (var dialog = new PhoneNrEntryDialog(new[] { "anne@example.net", "bob@example.org" }))
            {
                dialog.Show();
                var rows = dialog.Rows;
                var ok = (Button)dialog.Controls["okButton"];
                Assert.Equal(new[] { "anne@example.net", "bob@example.org" }, rows.Select(r => r.EmailAddress));
                Assert.True(rows[1].Top >= rows[0].Bottom && ok.Top >= rows[1].Bottom);
                Assert.Equal(rows[0].Left + rows[0].TextboxLeftOffset, dialog.Controls["phoneHeaderLabel"].Left);
                Assert.Equal(rows[0].Left + rows[0].CheckboxLeftOffset, dialog.Controls["skipHeaderLabel"].Left);
                Assert.False(ok.Enabled);

                rows[0].Controls["phoneTextBox"].Text = "+41 79 123 45 67";
                var bobsNumber = rows[1].Controls["phoneTextBox"];
                bobsNumber.Text = "+49 12";
                rows[1].ValidatePhoneNr();
                Assert.Equal(System.Drawing.Color.PaleVioletRed, bobsNumber.BackColor);
                Assert.False(ok.Enabled);

                rows[1].Skipped = true;
                Assert.True(ok.Enabled);
                Assert.Equal(new Dictionary<string, string> { ["anne@example.net"] = "+41 79 123 45 67" }, dialog.MobileNumbers);
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void PendingKeysArriveAtTheKeyUploaderAndWithoutOneListeningTheStubGivesFalse()
        {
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
