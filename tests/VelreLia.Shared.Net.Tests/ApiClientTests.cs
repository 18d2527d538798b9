/*
 * Checks ApiClient, built from the API URL and a bearer token taken from a WebApiClient, against
 * the StandInServer that ServerFixture shares across the class. Each test calls the client, then
 * asserts on the returned objects or, for submission e-mails, on what the server recorded in its
 * State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreLia.Shared.Net.ModelAPI;
using Xunit;

namespace VelreLia.Shared.Net.Tests
{
    /// <summary>
    /// ApiClient (given a bearer token) against the server stand-in.
    /// </summary>
    public class ApiClientTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fx;
        private readonly ApiClient client;

        public ApiClientTests(ServerFixture fixture)
        {
            fx = fixture;
            var webApiClient = fx.Client();
            // The token is read from webApiClient.Token only after this first call has completed,
            // so the wait has to come before the ApiClient is built.
            webApiClient.GetServerInfo().Wait();
            client = new ApiClient(fx.Server.ApiUrl, webApiClient.Token.access_token);
        }

        [Fact]
        public void UploadRequestsAreRegisteredWithASlotPerRecipientAndListedForTheirClient()
        {
            // A fresh client hash keeps slots registered by other tests out of the status lookups
            // below.
            var client2 = Guid.NewGuid().ToString();
            var request = new UploadRegistrationRequest { EmailClientHash = client2, Subject = "please upload" };
            request.Recipients.Add(new UploadRegistrationRequestRecipient { EmailHash = "h1" });
            request.Recipients.Add(new UploadRegistrationRequestRecipient { EmailHash = "h2" });

            var registered = client.RegisterUploadRequest(request);
            // There is one slot per recipient, in the order the recipients were added.
            Assert.Equal(new[] { "h1", "h2" }, registered.Slots.Select(s => s.UploaderHash));
            // Each slot's URL ends with "Upload/" followed by that slot's own id.
            Assert.All(registered.Slots, s => Assert.EndsWith("Upload/" + s.Id, s.SlotURL));

            // Looked up with the same client hash, the status lists the same slot ids, and each
            // slot points back at the registered request.
            var status = client.GetUploadRequestStatus(new UploadSubmissionsRequest { EmailClientHash = client2 });
            Assert.Equal(registered.Slots.Select(s => s.Id), status.UploadSlots.Select(s => s.Id));
            Assert.All(status.UploadSlots, s => Assert.Equal(registered.Id, s.UploadRequestId));
            // Status is filtered by client hash, so an unknown hash gets an empty slot list.
            Assert.Empty(client.GetUploadRequestStatus(new UploadSubmissionsRequest { EmailClientHash = "someone else" }).UploadSlots);
        }

        [Fact]
        public void ASendGoesThroughAndAWrongTokenGivesNull()
        {
            var request = new AttachmentsSendOpRequest { RecipientSlots = 1 };
            request.Files.Add(new AttachmentsSendOpRequestFile { FileName = "a.txt", Filetag = "t1", FileSize = 1, NumberOfParts = 1 });

            Assert.Equal("t1", client.SendAttachmentsSendOpRequest(request).Files.Single().Filetag);
            // A refused token makes this call return null instead of throwing.
            Assert.Null(new ApiClient(fx.Server.ApiUrl, "wrong").SendAttachmentsSendOpRequest(request));
        }

        [Fact]
        public void SubmissionEmailsAreHandedToTheServer()
        {
            var request = new EmailSubmissionRequest();
            request.Recipients.Add(new EmailSubmissionRequestRecipient { EmailTo = "to@example.com", EmailFrom = "me@example.com", Subject = "files", TokenID = Guid.NewGuid().ToString() });

            client.SendSubmissionEmails(request);

            // The server's State shows that the e-mail arrived, matched by the random TokenID.
            Assert.Contains(fx.Server.State.Emails, e => e.TokenID == request.Recipients.Single().TokenID);
        }
    }
}
