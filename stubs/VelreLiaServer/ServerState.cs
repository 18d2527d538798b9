// Stand-in of the VelreLia server (which can't be had here): what the server holds. Tokens, files and
// download slots are kept in memory; the bytes of the parts and of the joined files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using VelreLia.Shared.Core;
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
        public bool Blocked;
        public List<DateTime> AccessEvents = new List<DateTime>();
    }

    /// <summary>
    /// A download slot made by a send: the request it came with, its files and what happened to it.
    /// </summary>
    public class DownloadSlot
    {
        public Guid Id;
        public AttachmentsSendOpRequest Request;
        public List<StoredFile> Files = new List<StoredFile>();
        public DateTime Expires;
        public bool Blocked;
        public DateTime? LastWebAccess;

        public bool IsExpired => Expires < DateTime.UtcNow;
    }

    /// <summary>
    /// An upload request of a client (by its EmailClientHash): one upload slot per recipient.
    /// </summary>
    public class UploadRequest
    {
        public Guid Id;
        public string ClientHash;
        public List<UploadSlotItem> Slots = new List<UploadSlotItem>();
    }

    /// <summary>
    /// The mail with a send's password that the server would send to one recipient.
    /// </summary>
    public class PasswordEmail
    {
        public string Address;
        public string Language;
        public string Password;
    }

    public class ServerState
    {
        public ServerOptions Options => options;
        private readonly ServerOptions options;
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();

        /// <summary>
        /// Lock it to read or change Files and Slots.
        /// </summary>
        public readonly object Sync = new object();
        public readonly Dictionary<Guid, StoredFile> Files = new Dictionary<Guid, StoredFile>();
        public readonly Dictionary<Guid, DownloadSlot> Slots = new Dictionary<Guid, DownloadSlot>();
        public readonly List<UploadRequest> UploadRequests = new List<UploadRequest>();
        /// <summary>
        /// The mails the server was asked to send (POST Email), in order.
        /// </summary>
        public readonly List<EmailSubmissionRequestRecipient> Emails = new List<EmailSubmissionRequestRecipient>();
        /// <summary>
        /// The password mails of the sends with SendPassword, one per recipient; nothing leaves the machine.
        /// </summary>
        public readonly List<PasswordEmail> PasswordEmails = new List<PasswordEmail>();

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
        /// Addresses and file extensions the server was started to refuse are answered as rejected;
        /// a rejected file is not registered. With SendPassword each accepted recipient gets a password mail.
        /// </summary>
        public AttachmentsSendOpResponse RegisterSend(AttachmentsSendOpRequest request, string apiUrl)
        {
            var slot = new DownloadSlot { Id = Guid.NewGuid(), Request = request, Expires = request.ExpirationDateTime?.ToUniversalTime() ?? DateTime.UtcNow + options.LinkExpiration };
            var response = new AttachmentsSendOpResponse();
            response.RejectedEmailAddresses = (request.RecipientEmailAddresses ?? new List<string>())
                .Where(a => options.RejectedAddresses.Contains(a, StringComparer.OrdinalIgnoreCase)).ToList();
            lock (Sync)
            {
                foreach (var requested in request.Files ?? new List<AttachmentsSendOpRequestFile>())
                {
                    if (options.RejectedExtensions.Contains(requested.Extension, StringComparer.OrdinalIgnoreCase))
                    {
                        response.RejectedFileTags.Add(requested.Filetag);
                        continue;
                    }
                    var meta = new AttachmentsSendOpRequestFile(requested) { Id = Guid.NewGuid() };
                    meta.FileURL = meta.GetFileURL(apiUrl);
                    var file = new StoredFile { Id = meta.Id, Meta = meta, Slot = slot };
                    Files[file.Id] = file;
                    slot.Files.Add(file);
                    response.Files.Add(meta);
                }
                Slots[slot.Id] = slot;
                if (request.SendPassword)
                    PasswordEmails.AddRange((request.RecipientEmailAddresses ?? new List<string>()).Except(response.RejectedEmailAddresses)
                        .Select(a => new PasswordEmail { Address = a, Language = request.PasswordEmailLang, Password = request.Password }));
            }

            var downloadSlot = new AttachmentsSendOpRequestDownloadSlot { Id = slot.Id };
            downloadSlot.SlotURL = downloadSlot.Link = downloadSlot.GetSlotURL(apiUrl + "DownloadSlots");
            response.DownloadSlots.Add(downloadSlot);
            return response;
        }

        #endregion

        #region Download slots

        private DownloadSlot SlotOf(Guid slotId) => Slots.TryGetValue(slotId, out var slot) ? slot : throw new HttpError(HttpStatusCode.NotFound, "no such download slot");
        private StoredFile FileOf(Guid fileId) => Files.TryGetValue(fileId, out var file) ? file : throw new HttpError(HttpStatusCode.NotFound, "no such file");

        /// <summary>
        /// What the slot holds and what happened to it; each file's DownloadUrl is under rootUrl.
        /// </summary>
        public DownloadSlotResponse DescribeSlot(Guid slotId, string rootUrl)
        {
            lock (Sync)
            {
                var slot = SlotOf(slotId);
                var request = slot.Request;
                return new DownloadSlotResponse
                {
                    CloudFiles = slot.Files.Select(f => new DownloadSlotResponseItem
                    {
                        FileId = f.Id,
                        FileName = f.Meta.HumanFileName,
                        FileSize = ConvertString.CalcHumanFileSize(f.Meta.FileSize),
                        FileSizeInBytes = f.Meta.FileSize,
                        DownloadUrl = $"{rootUrl}api/DownloadSlots/{slot.Id}/Files/{f.Id}",
                        Encrypted = request.HasEncryption(),
                        IsExpired = slot.IsExpired,
                        IsBlocked = f.Blocked || slot.Blocked,
                        AccessEvents = f.AccessEvents.ToArray()
                    }).ToList(),
                    Downloadable = !slot.IsExpired && !slot.Blocked && slot.Files.Any(f => f.Uploaded && !f.Blocked && !DownloadsUsedUp(f)),
                    ProtectionType = request.HasEncryption() ? (request.EncWithAuthRequest?.IndividualRequests?.Count > 0 ? FileProtectionType.E2E_Encryption : FileProtectionType.PW_Encryption)
                                   : request.HasPWprotection() ? FileProtectionType.PW_Protection : FileProtectionType.Basic,
                    Salt = request.Salt,
                    Stamp = request.Stamp,
                    IsExpired = slot.IsExpired,
                    IsBlocked = slot.Blocked,
                    LastWebAccess = slot.LastWebAccess,
                    MaxFileDownloadsCount = request.MaxFileDownloadsCount
                };
            }
        }

        private static bool DownloadsUsedUp(StoredFile file) => file.Slot.Request.MaxFileDownloadsCount is byte max && file.AccessEvents.Count >= max;

        /// <summary>
        /// The bytes of an uploaded file of the slot, recorded as an access event; refused (403) when
        /// the file or slot is blocked or expired or the file's downloads are used up.
        /// </summary>
        public byte[] Download(Guid slotId, Guid fileId)
        {
            lock (Sync)
            {
                var slot = SlotOf(slotId);
                var file = slot.Files.FirstOrDefault(f => f.Id == fileId && f.Uploaded) ?? throw new HttpError(HttpStatusCode.NotFound, "no such file in the slot");
                if (slot.Blocked || file.Blocked || slot.IsExpired || DownloadsUsedUp(file))
                    throw new HttpError(HttpStatusCode.Forbidden, "the file can no longer be downloaded");

                var bytes = ReadFile(fileId);
                var now = DateTime.UtcNow;
                file.AccessEvents.Add(now);
                slot.LastWebAccess = now;
                return bytes;
            }
        }

        public bool BlockFile(Guid fileId, bool blocked)
        {
            lock (Sync)
                FileOf(fileId).Blocked = blocked;
            return true;
        }

        public bool BlockSlot(Guid slotId, bool blocked)
        {
            lock (Sync)
                SlotOf(slotId).Blocked = blocked;
            return true;
        }

        /// <summary>
        /// Deletes every file of the slot (the slot is the list of files).
        /// </summary>
        public bool DeleteSlotFiles(Guid slotId)
        {
            List<StoredFile> files;
            lock (Sync)
                files = SlotOf(slotId).Files.ToList();
            files.ForEach(f => DeleteFile(f.Id));
            return true;
        }

        #endregion

        #region Clients

        /// <summary>
        /// Each address with its registered public key, if any, and whether its key is pending.
        /// </summary>
        public CheckAuthResponse CheckAuthentication(CheckAuthRequest request)
        {
            return new CheckAuthResponse
            {
                Items = (request.RecipEmails ?? new List<string>()).Select(address =>
                {
                    options.PublicKeys.TryGetValue(address, out var key);
                    bool pending = string.Equals(key, "pending", StringComparison.OrdinalIgnoreCase);
                    return new CheckAuthResponseItem { Email = address, Pending = pending, PubKey = key == null || pending ? (RSAPublicKey?)null : (RSAPublicKey)key };
                }).ToList()
            };
        }

        /// <summary>
        /// Registers an upload request: one upload slot, with its link, per recipient.
        /// </summary>
        public UploadRegistrationResponse RegisterUploadRequest(UploadRegistrationRequest request, string rootUrl)
        {
            var uploadRequest = new UploadRequest { Id = Guid.NewGuid(), ClientHash = request.EmailClientHash };
            foreach (var recipient in request.Recipients ?? new List<UploadRegistrationRequestRecipient>())
            {
                var slot = new UploadSlotItem { Id = Guid.NewGuid(), UploaderHash = recipient.EmailHash };
                slot.SlotURL = slot.Link = slot.GetSlotURL(rootUrl);
                uploadRequest.Slots.Add(slot);
            }
            lock (Sync)
                UploadRequests.Add(uploadRequest);

            var response = new UploadRegistrationResponse { Id = uploadRequest.Id };
            uploadRequest.Slots.ForEach(response.Slots.Add);
            return response;
        }

        /// <summary>
        /// The upload slots of all upload requests of the client.
        /// </summary>
        public UploadSubmissionsResponse UploadSlotsOf(UploadSubmissionsRequest request)
        {
            var response = new UploadSubmissionsResponse();
            lock (Sync)
                foreach (var uploadRequest in UploadRequests.Where(r => r.ClientHash == request.EmailClientHash))
                    foreach (var slot in uploadRequest.Slots)
                        response.UploadSlots.Add(new UploadSubmissionsResponseSlot { Id = slot.Id, UploaderHash = slot.UploaderHash, UploadRequestId = uploadRequest.Id });
            return response;
        }

        public int QueueEmails(EmailSubmissionRequest request)
        {
            lock (Sync)
            {
                Emails.AddRange(request.Recipients ?? new List<EmailSubmissionRequestRecipient>());
                return Emails.Count;
            }
        }

        #endregion
    }
}
