using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Crypto;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.AddIn.Express.Helpers
{
    /// <summary>
    /// The part of a send that touches no Outlook object: the server's request from the pane's values
    /// and the recipients, the upload manager's jobs and its signal, and the links of an upload request.
    /// </summary>
    public class SendHelper
    {
        /// <summary>
        /// The upload manager's part size (1 MiB).
        /// </summary>
        public const int PartSize = 1048576;

        /// <summary>
        /// The upload manager appends the 16-byte file counter to an encrypted file.
        /// </summary>
        public const int CounterSize = 16;

        /// <summary>
        /// The pipe on which the upload manager waits for "0x01" (its Program.pipeName).
        /// </summary>
        public const string UploaderPipeName = "_VelreLiaUploadManagerPipe";

        /// <summary>
        /// The scheme of the upload manager's encryption: AES with a 256-bit key in counter mode.
        /// </summary>
        public const string EncScheme = "AES-256-CTR";

        private readonly WebApiClient _apiClient;
        private readonly string _cacheFolder;
        private readonly EventLog _eventLog;

        /// <summary>
        /// cacheFolder is the upload manager's: its jobs go in the Inbox under it.
        /// </summary>
        public SendHelper(WebApiClient apiClient, string cacheFolder, EventLog eventLog = null)
        {
            _apiClient = apiClient;
            _cacheFolder = cacheFolder;
            _eventLog = eventLog;
        }

        /// <summary>
        /// With files when the pane is enabled and holds some, with a request when the request pane is
        /// armed; traditionally otherwise, and always when outgoing handling is disabled.
        /// </summary>
        public static SendMethod GetSendMethod(bool disableOutgoing, bool paneEnabled, bool hasFiles, bool requestArmed)
        {
            if (disableOutgoing)
                return SendMethod.Traditional;
            if (paneEnabled && hasFiles)
                return SendMethod.WithFiles;
            return requestArmed ? SendMethod.WithRequest : SendMethod.Traditional;
        }

        /// <summary>
        /// The request for the files (by their new file tags), the recipients and the pane's values.
        /// A file's name goes in Base64, as the server takes it; an encrypted file's size and parts
        /// count the counter the upload manager appends. Encryption sends its scheme (and the password
        /// only for the server to mail it), protection the password; both a new salt, from which and
        /// the password an encrypted file's key comes.
        /// End-to-end encryption sends the scheme only: its key is new (see AddEncWithAuthRequest).
        /// </summary>
        public static AttachmentsSendOpRequest CreateRequest(IDictionary<Guid, FileModel> files, IList<RecipientsModel> recipients,
            string subject, string userName, SecuritySetting security, PasswordSettingsModel passwordSettings,
            DateTime? expirationDateTime, byte? maxFileDownloadsCount)
        {
            bool encrypted = security == SecuritySetting.EncryptionNoAuth || security == SecuritySetting.EndToEndEncryption;
            var request = new AttachmentsSendOpRequest
            {
                UserName = userName,
                Subject = subject,
                EncScheme = encrypted ? EncScheme : null,
                RecipientEmailAddresses = recipients.Select(r => r.Address).ToList(),
                RecipientSlots = recipients.Count,
                ExpirationDateTime = expirationDateTime,
                MaxFileDownloadsCount = maxFileDownloadsCount
            };
            if (security == SecuritySetting.EncryptionNoAuth || security == SecuritySetting.PwProtection)
            {
                request.Password = encrypted && !passwordSettings.SendInSeperateEmail ? null : passwordSettings.Password;
                request.Salt = Guid.NewGuid().ToString("N");
                request.SendPassword = passwordSettings.SendInSeperateEmail;
                request.PasswordEmailLang = passwordSettings.PwEmailLangCode;
            }

            foreach (var file in files)
            {
                long fileSize = new FileInfo(file.Value.FileLocation).Length + (encrypted ? CounterSize : 0);
                request.Files.Add(new AttachmentsSendOpRequestFile
                {
                    FileName = ConvertString.Instance.EncodeTo64UTF8(file.Value.FileName ?? Path.GetFileName(file.Value.FileLocation)),
                    Filetag = file.Key.ToString(),
                    FileSize = fileSize,
                    ContentType = "application/octet-stream",
                    NumberOfParts = (int)((fileSize + PartSize - 1) / PartSize)
                });
            }
            return request;
        }

        /// <summary>
        /// The key of an encrypted file, from the password and the request's salt.
        /// </summary>
        public static byte[] DeriveKey(string password, string salt)
        {
            using (var deriveBytes = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt), 3000))
                return deriveBytes.GetBytes(32);
        }

        /// <summary>
        /// A new random key for the files of a send with end-to-end encryption.
        /// </summary>
        public static byte[] NewFileKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(key);
            return key;
        }

        /// <summary>
        /// End-to-end encryption of the request's files with the key. The server tells which
        /// recipients have a public key (CheckAuthentication): each of them gets the key encrypted to
        /// it, each other one the mobile number (in E.164) that askMobileNumbers gives for its address,
        /// in the order of the request's recipients. A recipient given no number (skipped) leaves the
        /// request. Returns the keys of the pending recipients, their download slot still to be set,
        /// or null when askMobileNumbers gives null (the user cancelled).
        /// </summary>
        public List<PendingKey> AddEncWithAuthRequest(AttachmentsSendOpRequest request, byte[] key,
            Func<IList<string>, IDictionary<string, string>> askMobileNumbers)
        {
            var addresses = request.RecipientEmailAddresses.Distinct().ToList();
            var auth = Task.Run(() => _apiClient.CheckAuthentication(new CheckAuthRequest { RecipEmails = addresses })).Result;
            var items = addresses.ToDictionary(a => a, a => auth.Items?.FirstOrDefault(i => string.Equals(i.Email, a, StringComparison.OrdinalIgnoreCase)));
            var withoutKey = addresses.Where(a => items[a]?.PubKey == null).ToList();
            var numbers = withoutKey.Count > 0 ? askMobileNumbers(withoutKey) : new Dictionary<string, string>();
            if (numbers == null)
                return null;

            request.RecipientEmailAddresses = addresses.Where(a => !withoutKey.Contains(a) || numbers.ContainsKey(a)).ToList();
            request.RecipientSlots = request.RecipientEmailAddresses.Count;
            request.EncWithAuthRequest = new EncWithAuthRequest();
            foreach (var address in request.RecipientEmailAddresses)
            {
                var pubKey = items[address]?.PubKey;
                request.EncWithAuthRequest.IndividualRequests.Add(pubKey.HasValue
                    ? new EncWithAuthItem { KeyEncrypted = CryptoUtil.RSAEncrypt(pubKey.Value.N, pubKey.Value.E, key) }
                    : new EncWithAuthItem { MobileNumber = PhoneNrUtil.Format(numbers[address]) });
            }
            return request.RecipientEmailAddresses.Where(a => items[a]?.Pending == true)
                .Select(a => new PendingKey { Recipient = a, SlotKey = new DownloadSlotKey { Key = key } }).ToList();
        }

        /// <summary>
        /// Sends the request to the server, off the calling thread so that its synchronization context
        /// can't block the call.
        /// </summary>
        public AttachmentsSendOpResponse AttachmentsSendOp(AttachmentsSendOpRequest request)
        {
            return Task.Run(() => _apiClient.AttachmentsSendOp(request)).Result;
        }

        /// <summary>
        /// Each file of the answer that the request still holds becomes a job in the upload manager's
        /// Inbox, with the key when encrypted; then the upload manager is told. Returns the sent files
        /// (without the key).
        /// </summary>
        public List<AttachmentsSendOpRequestFile> QueueUploads(AttachmentsSendOpRequest request, AttachmentsSendOpResponse response,
            IDictionary<Guid, FileModel> files, byte[] key)
        {
            var inboxPath = Path.Combine(_cacheFolder, "Inbox");
            Directory.CreateDirectory(inboxPath);
            var jobs = response.Files.Where(f => request.Files.Any(r => r.Filetag == f.Filetag))
                .Select(f => new FileItemToUpload(f) { FileLocation = files[Guid.Parse(f.Filetag)].FileLocation, Key = key }).ToList();
            foreach (var job in jobs)
                File.WriteAllText(Path.Combine(inboxPath, $"{job.Id}.json"), job.ToJson());

            SignalUploader();
            return jobs.Select(j => new AttachmentsSendOpRequestFile(j)).ToList();
        }

        /// <summary>
        /// Tells the upload manager to read its Inbox; when it doesn't run, the jobs wait there for
        /// its start.
        /// </summary>
        public void SignalUploader()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", UploaderPipeName, PipeDirection.Out))
                {
                    client.Connect(1000);
                    using (var streamWriter = new StreamWriter(client))
                        streamWriter.WriteLine("0x01");
                }
            }
            catch (Exception ex)
            {
                _eventLog?.WriteEntry("Could not signal the upload manager: \n " + ex.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Registers an upload request of the sender to the recipients with the message. Gives each
        /// recipient's address the link of its own slot: the one whose uploader hash is the recipient's.
        /// </summary>
        public Dictionary<string, string> RequestUploads(IList<RecipientsModel> recipients, string senderAddress, string message, string subject)
        {
            var request = new UploadRegistrationRequest
            {
                UserName = _apiClient.UserName,
                EmailClientHash = EmailHasher.Hash(new MailAddress(senderAddress)),
                UploadMessage = message,
                Subject = subject
            };
            var hashes = recipients.Select(r => r.Address).Distinct().ToDictionary(a => a, a => EmailHasher.Hash(new MailAddress(a)));
            foreach (var hash in hashes.Values)
                request.Recipients.Add(new UploadRegistrationRequestRecipient { EmailHash = hash });

            var response = Task.Run(() => _apiClient.UploadRegistration(request)).Result;
            return hashes.ToDictionary(h => h.Key, h => response.Slots.First(s => s.UploaderHash == h.Value).SlotURL);
        }

        /// <summary>
        /// The HTML body with the text as its first paragraph.
        /// </summary>
        public static string InsertParagraph(string htmlBody, string text)
        {
            var paragraph = $"<p>{text}</p>";
            var bodyTag = Regex.Match(htmlBody ?? string.Empty, "<body[^>]*>", RegexOptions.IgnoreCase);
            return bodyTag.Success ? htmlBody.Insert(bodyTag.Index + bodyTag.Length, paragraph) : paragraph + htmlBody;
        }
    }
}
