// Stand-in of the VelreLia server (which can't be had here): what the server holds. Tokens, files and
// download slots are kept in memory; the bytes of the parts and of the joined files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.StandIn.Server
{
    /// <summary>
    /// A file the server knows: registered by a send (Meta, Slot) and/or uploaded in parts.
    /// </summary>
    public class StoredFile
    {
        public Guid Id;
        public AttachmentsSendOpRequestFile Meta;
        public DownloadSlot Slot;
        public bool Uploaded;
    }

    /// <summary>
    /// A download slot made by a send: the request it came with and its files.
    /// </summary>
    public class DownloadSlot
    {
        public Guid Id;
        public AttachmentsSendOpRequest Request;
        public List<StoredFile> Files = new List<StoredFile>();
    }

    public class ServerState
    {
        private readonly ServerOptions options;
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();

        /// <summary>
        /// Lock it to read or change Files and Slots.
        /// </summary>
        public readonly object Sync = new object();
        public readonly Dictionary<Guid, StoredFile> Files = new Dictionary<Guid, StoredFile>();
        public readonly Dictionary<Guid, DownloadSlot> Slots = new Dictionary<Guid, DownloadSlot>();

        public string DataFolder { get; }

        public ServerState(ServerOptions options)
        {
            this.options = options;
            DataFolder = options.DataFolder ?? Path.Combine(Path.GetTempPath(), "VelreLiaServer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
        }

        #region Tokens

        /// <summary>
        /// A new token for the configured key and secret, null for any other pair.
        /// </summary>
        public BearerToken IssueToken(string userName, string password)
        {
            if (userName != options.ApiKey || password != options.ApiSecret)
                return null;

            var token = new BearerToken { access_token = Guid.NewGuid().ToString("N"), token_type = "bearer", userName = userName, expires_in = options.TokenLifetime };
            lock (tokens)
                tokens[token.access_token] = DateTime.UtcNow.AddSeconds(options.TokenLifetime);
            return token;
        }

        public bool IsValidToken(string token)
        {
            lock (tokens)
                return tokens.TryGetValue(token, out var expires) && expires > DateTime.UtcNow;
        }

        /// <summary>
        /// Ends the life of every token issued so far.
        /// </summary>
        public void ExpireTokens()
        {
            lock (tokens)
                tokens.Clear();
        }

        #endregion

        #region Files

        private string PartPath(Guid fileId, int number) => Path.Combine(DataFolder, $"{fileId}.part{number}");
        private string FilePath(Guid fileId) => Path.Combine(DataFolder, fileId.ToString());

        /// <summary>
        /// Stores (or replaces) part number of the file.
        /// </summary>
        public void StorePart(Guid fileId, int number, byte[] bytes)
        {
            lock (Sync)
            {
                if (!Files.ContainsKey(fileId))
                    Files[fileId] = new StoredFile { Id = fileId };
                File.WriteAllBytes(PartPath(fileId, number), bytes);
            }
        }

        /// <summary>
        /// Joins parts 1..count, in order, into the stored file and drops the parts; fails, keeping
        /// the parts, when one of them is missing.
        /// </summary>
        public void JoinParts(Guid fileId, int count)
        {
            lock (Sync)
            {
                if (!Files.TryGetValue(fileId, out var file))
                    throw new HttpError(HttpStatusCode.NotFound, "no such file");
                var missing = Enumerable.Range(1, count).Where(n => !File.Exists(PartPath(fileId, n))).ToList();
                if (count < 1 || missing.Count > 0)
                    throw new HttpError(HttpStatusCode.BadRequest, "parts missing: " + string.Join(", ", missing));

                using (var output = File.Create(FilePath(fileId)))
                    for (int n = 1; n <= count; n++)
                        using (var part = File.OpenRead(PartPath(fileId, n)))
                            part.CopyTo(output);
                for (int n = 1; n <= count; n++)
                    File.Delete(PartPath(fileId, n));
                file.Uploaded = true;
            }
        }

        /// <summary>
        /// The bytes of an uploaded file, null when there is none.
        /// </summary>
        public byte[] ReadFile(Guid fileId)
        {
            lock (Sync)
                return Files.TryGetValue(fileId, out var file) && file.Uploaded ? File.ReadAllBytes(FilePath(fileId)) : null;
        }

        /// <summary>
        /// Forgets the file, its parts and bytes, and takes it out of its slot; false when unknown.
        /// </summary>
        public bool DeleteFile(Guid fileId)
        {
            lock (Sync)
            {
                if (!Files.TryGetValue(fileId, out var file))
                    return false;
                Files.Remove(fileId);
                file.Slot?.Files.Remove(file);
                foreach (var path in Directory.GetFiles(DataFolder, fileId + "*"))
                    File.Delete(path);
                return true;
            }
        }

        #endregion

        #region Sends

        /// <summary>
        /// Registers a send: one download slot and a new file id for each file, the file tags echoed.
        /// </summary>
        public AttachmentsSendOpResponse RegisterSend(AttachmentsSendOpRequest request, string apiUrl)
        {
            var slot = new DownloadSlot { Id = Guid.NewGuid(), Request = request };
            var response = new AttachmentsSendOpResponse();
            lock (Sync)
            {
                foreach (var requested in request.Files ?? new List<AttachmentsSendOpRequestFile>())
                {
                    var meta = new AttachmentsSendOpRequestFile(requested) { Id = Guid.NewGuid() };
                    meta.FileURL = meta.GetFileURL(apiUrl);
                    var file = new StoredFile { Id = meta.Id, Meta = meta, Slot = slot };
                    Files[file.Id] = file;
                    slot.Files.Add(file);
                    response.Files.Add(meta);
                }
                Slots[slot.Id] = slot;
            }

            var downloadSlot = new AttachmentsSendOpRequestDownloadSlot { Id = slot.Id };
            downloadSlot.SlotURL = downloadSlot.Link = downloadSlot.GetSlotURL(apiUrl + "DownloadSlots");
            response.DownloadSlots.Add(downloadSlot);
            return response;
        }

        #endregion
    }
}
