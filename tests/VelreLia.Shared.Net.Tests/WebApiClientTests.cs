/*
 * Exercises WebApiClient against the StandInServer from ServerFixture, with each test making a
 * fresh client from the fixture's key and secret. Most calls return tasks that the tests block on
 * with .Result or Wait, so a server failure surfaces as an AggregateException wrapping the
 * client's own exception. The download tests first place content on the server through fx.Send.
 * They then read the slot, download through its link and check how the access counters and block
 * flags change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using VelreLia.Shared.Net.ModelAPI;
using Newtonsoft.Json;
using Xunit;

namespace VelreLia.Shared.Net.Tests
{
    /// <summary>
    /// WebApiClient's calls as the add-in and the uploader make them, against the server stand-in.
    /// </summary>
    public class WebApiClientTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fx;

        public WebApiClientTests(ServerFixture fixture)
        {
            fx = fixture;
        }

        /// <summary>
        /// Keeps every reported byte count so that a test can compare the last report with the file
        /// size.
        /// </summary>
        private class Recorder : IProgress<IFileTransferProgress>
        {
            public readonly List<long> Reports = new List<long>();
            public void Report(IFileTransferProgress value) => Reports.Add(value.BytesTransferred);
        }

        [Fact]
        public void ATokenForKeyAndSecretGivesTheServerVersionAndAWrongSecretNone()
        {
            var client = fx.Client();
            // GetServerInfo is the first call, and after it Token holds the bearer token checked
            // next.
            Assert.False(string.IsNullOrEmpty(client.GetServerInfo().Result.Version));
            Assert.Equal("bearer", client.Token.token_type);

            // With the wrong secret the token request fails with HTTP 400, which surfaces as a
            // WebApiClientException inside the task's AggregateException.
            var refused = Assert.IsType<WebApiClientException>(Assert.Throws<AggregateException>(() => fx.Client("wrong").GetServerInfo().Result).InnerException);
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }

        [Fact]
        public void TheSupportedLanguagesAndTheUsersLanguage()
        {
            var languages = fx.Client().GetSupportedLanguages().Result;
            Assert.Equal(new[] { "en", "de" }, languages.Languages);
            // The user's language is expected to be "en", one of the two languages the fixture
            // configures.
            Assert.Equal("en", languages.UserLanguage);
        }

        /// <summary>
        /// Installed only on the test's own thread below, so no other test is affected.
        /// </summary>
        private class BlockedContext : SynchronizationContext
        {
            // As on a UI thread that waits for the call: what is posted to it never runs.
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public void SendRequestReturnsOnAThreadWhoseSynchronizationContextWaitsForIt()
        {
            SupportedLangsResponse languages = null;
            // If SendRequest resumed its work through the captured context, the posted
            // continuation would be dropped. The thread would then never finish, and Join would
            // fail after 10 seconds.
            var caller = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
#pragma warning disable 618
                languages = fx.Client().SendRequest<SupportedLangsResponse>("AttachmentsSendOp", HttpMethod.Get);
#pragma warning restore 618
            }) { IsBackground = true };
            caller.Start();
            // The thread is a background thread, so a hang can't keep the test process alive.
            Assert.True(caller.Join(10000));
            Assert.Equal("en", languages.UserLanguage);
        }

        [Fact]
        public void ASendRejectsTheRefusedAddressAndFileTag()
        {
            var request = new AttachmentsSendOpRequest { RecipientSlots = 2, RecipientEmailAddresses = new List<string> { "ok@example.com", "Blocked@Example.com" } };
            request.Files.Add(new AttachmentsSendOpRequestFile { FileName = "notes.txt", Filetag = Guid.NewGuid().ToString(), FileSize = 10, NumberOfParts = 1 });
            // The ".exe" extension is refused, so only notes.txt is accepted.
            request.Files.Add(new AttachmentsSendOpRequestFile { FileName = "tool.exe", Filetag = Guid.NewGuid().ToString(), FileSize = 10, NumberOfParts = 1 });

            var response = fx.Client().PostAttachmentsSendOp(request).Result;

            Assert.Equal(new[] { "Blocked@Example.com" }, response.RejectedEmailAddresses);
            Assert.Equal(new[] { request.Files[1].Filetag }, response.RejectedFileTags);
            Assert.Equal(request.Files[0].Filetag, response.Files.Single().Filetag);
            // The accepted file gets a server-assigned, non-empty Guid.
            Assert.NotEqual(Guid.Empty, response.Files.Single().Id);
            Assert.Single(response.DownloadSlots);
        }

        [Fact]
        public void ADownloadIsRecordedOnTheSlotAndItsLastAllowedDownloadEndsIt()
        {
            // A maxDownloads of 1 makes the first download the last one allowed.
            var slotId = fx.Send(1, "report.txt").DownloadSlots.Single().Id;
            // the add-in's slot tracker reads the slot with a plain WebClient and no token
            var before = JsonConvert.DeserializeObject<DownloadSlotResponse>(new WebClient().DownloadString(new Uri(new Uri(fx.Server.Url), $"api/DownloadSlots/{slotId}")));
            var file = before.CloudFiles.Single();
            Assert.Equal("report.txt", file.FileName);
            // The file's id is the last one in its link.
            Assert.Equal(file.FileId, new DownloadSlotResponseItem { DownloadUrl = file.DownloadUrl }.FileId);
            // No access is recorded yet, and the slot can be downloaded.
            Assert.Equal(0, file.AccessEventsCount);
            Assert.True(before.Downloadable);

            var path = Path.GetTempFileName();
            var progress = new Recorder();
            var client = fx.Client();
            // DownLoadFile yields the byte count written to path, which equals the file's size
            // (100000 for any name, from ServerFixture.Bytes).
            Assert.Equal(file.FileSizeInBytes, client.DownLoadFile(file.DownloadUrl, path, progress).Result);
            Assert.Equal(ServerFixture.Bytes("report.txt"), File.ReadAllBytes(path));
            // The final progress report carries the full count.
            Assert.Equal(file.FileSizeInBytes, progress.Reports.Last());

            // Reading the slot again shows one access event and a recorded web access. The slot is
            // no longer downloadable because its only allowed download is used.
            var after = client.GetDownloadSlotAsync(slotId.ToString()).Result;
            Assert.Equal(1, after.CloudFiles.Single().AccessEventsCount);
            Assert.NotNull(after.LastWebAccess);
            Assert.False(after.Downloadable);
            // A second download of the used-up file fails; ThrowsAny accepts the
            // AggregateException raised by .Result.
            Assert.ThrowsAny<Exception>(() => client.DownLoadFile(file.DownloadUrl, path, null).Result);
        }

        [Fact]
        public void FilesAndSlotsAreBlockedUnblockedAndDeleted()
        {
            var send = fx.Send(null, "a.txt", "b.txt");
            var client = fx.Client();
            string slotId = send.DownloadSlots.Single().Id.ToString();
            Guid first = send.Files.First().Id, second = send.Files.Last().Id;
            // Re-reads the slot on every call, since block and delete state change between steps.
            Func<DownloadSlotResponse> slot = () => client.GetDownloadSlotAsync(slotId).Result;
            // Tells whether a file can be downloaded right now, turning a failed download task
            // into false.
            Func<Guid, bool> downloads = id =>
            {
                try { return client.DownLoadFile(slot().CloudFiles.Single(f => f.FileId == id).DownloadUrl, Path.GetTempFileName(), null).Result > 0; }
                catch (AggregateException) { return false; }
            };

            // Blocking one file leaves the other one downloadable, and unblocking restores it.
            Assert.True(client.BlockSlotFileAsync(first).Result);
            Assert.True(slot().CloudFiles.Single(f => f.FileId == first).IsBlocked);
            Assert.False(downloads(first));
            Assert.True(downloads(second));
            Assert.True(client.UnblockSlotFileAsync(first).Result);
            Assert.True(downloads(first));

            // Blocking the whole slot stops downloads even of files that are not blocked
            // themselves.
            Assert.True(client.BlockSlotAsync(slotId).Result);
            Assert.True(slot().IsBlocked);
            Assert.False(downloads(second));
            Assert.True(client.UnblockSlotAsync(slotId).Result);
            Assert.True(downloads(second));

            // DeleteSlotFileAsync removes one file from the slot, and DeleteSlotAllFileAsync then
            // empties it.
            Assert.True(client.DeleteSlotFileAsync(first).Result);
            Assert.Equal(new[] { second }, slot().CloudFiles.Select(f => f.FileId));
            Assert.True(client.DeleteSlotAllFileAsync(slotId).Result);
            Assert.Empty(slot().CloudFiles);
        }

        [Fact]
        public void TheAuthenticationCheckGivesEachAddressItsKeyOrPendingState()
        {
            var items = fx.Client().CheckAuthentication(new CheckAuthRequest { RecipEmails = new List<string> { "Keyed@example.com", "waiting@example.com", "new@example.com" } }).Result.Items;

            Assert.Equal(ServerFixture.PublicKey.ToB64(), items[0].PubKey?.ToB64());
            Assert.False(items[0].Pending);
            // An address whose table entry is "pending" is reported as pending, with no key.
            Assert.True(items[1].Pending);
            Assert.Null(items[1].PubKey);
            // An address that is not in the table is neither pending nor keyed.
            Assert.False(items[2].Pending || items[2].PubKey.HasValue);
        }

        [Fact]
        public void TheLinkExpirationIsTheServersSetting()
        {
            // The fixture sets LinkExpiration to three days.
            Assert.Equal(TimeSpan.FromDays(3), fx.Client().GetLinkExpirationTimeSpan().Result);
        }

        [Fact]
        public void TheLicenceCheckIsRefused()
        {
            // This server refuses the licence check, which the client reports as an
            // InvalidLicenseException inside the AggregateException from Wait.
            Assert.IsType<InvalidLicenseException>(Assert.Throws<AggregateException>(() => fx.Client().CheckLicenceAsync().Wait()).InnerException);
        }
    }
}
