/*
 * Starts one StandInServer per test class and hands tests WebApiClients for it. The server gets a
 * fixed API key and secret, a three-day link lifetime, two languages, one refused address and one
 * refused extension, and two entries in its key table. Send registers files through
 * AttachmentsSendOp and writes their content straight into the server's State, so tests can
 * download them without running an upload. Bytes makes that content from a name, and Dispose
 * disposes the server when xUnit tears the fixture down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;
using VelreLia.StandIn.Server;

namespace VelreLia.Shared.Net.Tests
{
    /// <summary>
    /// One server stand-in for a test class, started with refusal rules, languages, a link lifetime and
    /// registered keys.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Key = "net-key", Secret = "net-secret";
        /// <summary>
        /// PublicKey is static so that tests can compare what CheckAuthentication returns against
        /// it.
        /// </summary>
        public static readonly RSAPublicKey PublicKey = new RSAPublicKey { N = new byte[] { 1, 2, 3 }, E = new byte[] { 1, 0, 1 } };

        public readonly StandInServer Server = StandInServer.Start(new ServerOptions
        {
            Url = null,
            ApiKey = Key,
            ApiSecret = Secret,
            LinkExpiration = TimeSpan.FromDays(3),
            Languages = new List<string> { "en", "de" },
            RejectedAddresses = new List<string> { "blocked@example.com" },
            RejectedExtensions = new List<string> { ".exe" },
            PublicKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["keyed@example.com"] = PublicKey, ["waiting@example.com"] = "pending" }
        });

        /// <summary>
        /// Passing another secret gives a client whose token request the server refuses.
        /// </summary>
        public WebApiClient Client(string secret = Secret) => new WebApiClient(Server.ApiUrl, Key, secret);

        /// <summary>
        /// Sends the named files (AttachmentsSendOp) and stores their bytes as the upload manager would
        /// have uploaded them.
        /// </summary>
        public AttachmentsSendOpResponse Send(byte? maxDownloads, params string[] names)
        {
            // maxDownloads goes into MaxFileDownloadsCount; with 1, the slot stops being
            // downloadable after a single download, as WebApiClientTests checks.
            var request = new AttachmentsSendOpRequest { RecipientSlots = 1, Subject = "test", MaxFileDownloadsCount = maxDownloads };
            foreach (var name in names)
                request.Files.Add(new AttachmentsSendOpRequestFile { FileName = ConvertString.Instance.EncodeTo64UTF8(name), Filetag = Guid.NewGuid().ToString(), FileSize = Bytes(name).Length, ContentType = "text/plain", NumberOfParts = 1 });
            // .Result blocks until the server answers.
            var response = Client().AttachmentsSendOp(request).Result;
            foreach (var file in response.Files)
            {
                // The stored content is rebuilt from HumanFileName, and tests expect the
                // downloaded bytes to equal Bytes of the original name.
                Server.State.StorePart(file.Id, 1, Bytes(file.HumanFileName));
                // Part 1 is stored before the single part is joined, matching NumberOfParts = 1 in
                // the request.
                Server.State.JoinParts(file.Id, 1);
            }
            return response;
        }

        /// <summary>
        /// Yields 100000 bytes that depend only on the name's length. For "a.txt" (length 5) they
        /// run 5, 6, 7 and so on, wrapping through the byte cast, so i = 251 gives 0. Names of
        /// equal length therefore get identical content.
        /// </summary>
        public static byte[] Bytes(string name) => Enumerable.Range(0, 100000).Select(i => (byte)(name.Length + i)).ToArray();

        public void Dispose() => Server.Dispose();
    }
}
