/*
 * Runs the upload queue of a desktop client. Jobs arrive as JSON records in an inbox folder, both
 * at start-up and when a client on the named pipe sends the rescan line. Each job is split into
 * parts and recorded in a processing folder, and its missing parts are queued on the thread pool.
 * Each part is read, optionally encrypted, posted with a bearer token and marked done in the
 * processing record. The part that completes the count commits the file with a PUT and deletes the
 * record. Records left in the processing folder let a restart resume unfinished jobs, and events
 * report progress, completion, missing files and errors.
 */
using VelreLia.Desktop.Uploader.Events;
using VelreLia.Desktop.Uploader.Model;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.String;

namespace VelreLia.Desktop.Uploader.Managers
{
    /// <summary>
    /// The outcome of one part upload. Success and Cancelled end the retry loop, and Unauthorized
    /// triggers a token refresh before the next attempt.
    /// </summary>
    public enum UploadResponse
    {
        Success = 1,
        Cancelled,
        Unauthorized,
        Error
    }

    public class UploadManager
    {
        public string ApplicationDataPath;
        public string InboxPath;
        public string ProcessPath;
        public string ApiUrl;
        public string ClientId;
        public string ClientKey;
        /// <summary>
        /// Shared by part uploads, commits and deletes, and replaced in place by UpdateBearerToken.
        /// </summary>
        public string BearerToken;
        public string UploadManagerCacheLocation;
        readonly EventLog EventLog = null;

        public event ExceptionThrownEvent ExceptionThrown;
        public event FileUploadAddedEvent FileUploadAdded;
        public event FileUploadProgressEvent FileUploadProgress;
        public event FileUploadCompletedEvent FileUploadCompleted;
        public event FileUploadStartedEvent FileUploadStarted;
        public event FileNotFoundEvent FileNotFound;

        public UploadManager(EventLog eventLog = null)
        {
            this.EventLog = eventLog;
            // Example: 1 processor gives a cap of 2 worker threads and 4 completion-port threads,
            // and 8 processors give 8 and 16. The cap applies to the whole process.
            int maxThreads = Environment.ProcessorCount == 1 ? 2 : Environment.ProcessorCount;
            EventLog?.WriteEntry($"Upload manager started with: {maxThreads} threads", EventLogEntryType.Information);
            ThreadPool.SetMaxThreads(maxThreads, 2 * maxThreads);
            // LoadConfig must run first because it sets InboxPath and ProcessPath, which the
            // folder checks and both loads use.
            LoadConfig();

            if (!Directory.Exists(InboxPath))
                Directory.CreateDirectory(InboxPath);

            if (!Directory.Exists(ProcessPath))
                Directory.CreateDirectory(ProcessPath);

            // Jobs left from earlier runs first: the inbox scan moves its jobs into the processing
            // folder, where a later scan would queue them a second time.
            LoadProcessing();
            LoadInbox();

            // The pipe listener loops on its own task, so the constructor returns without waiting
            // for a client.
            Task.Factory.StartNew(StartPipeServer);
        }

        /// <summary>
        /// Static, so every manager instance shares it. It serialises token refreshes, event-log
        /// writes, block reads and writes to the processing folder.
        /// </summary>
        private static readonly object LockObj = new object();

        private void LoadConfig()
        {
            // Settings are read from the 32-bit registry view under Software\VelreLia; ApiKey and
            // ApiSecret become the client id and key.
            var regHelper = new RegistryHelper(Microsoft.Win32.RegistryView.Registry32, @"Software\VelreLia");
            ApiUrl = regHelper.ReadKey("ApiUrl", string.Empty);
            ClientId = regHelper.ReadKey("ApiKey", string.Empty);
            ClientKey = regHelper.ReadKey("ApiSecret", string.Empty);
            UploadManagerCacheLocation = regHelper.ReadKey("UploadManagerCacheLocation", string.Empty);

            // The cache folder falls back to LocalApplicationData\VelreLia when the registry value
            // is empty or not chosen.
            ApplicationDataPath = CurrentUserSecurity.Instance.SelectCacheFolder(UploadManagerCacheLocation, Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreLia"));

            lock (LockObj)
                EventLog?.WriteEntry($"Using cache: {ApplicationDataPath}", EventLogEntryType.Information);
             
            InboxPath = Path.Combine(ApplicationDataPath, "Inbox");
            ProcessPath = Path.Combine(ApplicationDataPath, "Proccessing");
        }

        private void UpdateBearerToken()
        {
            using (var client = new WebClient())
            {
                // The token endpoint comes from ApiUrl with api/ replaced by Token, so a base
                // ending in api/ becomes one ending in Token. The client id and key are sent as an
                // OAuth password grant.
                var body = client.UploadValues(ApiUrl.Replace("api/", "Token"), new NameValueCollection()
                 {
                   { "username",  ClientId},
                   { "password", ClientKey},
                   { "grant_type", "password" }
                 });

                var bearerToken = JsonConvert.DeserializeObject<BearerToken>(Encoding.UTF8.GetString(body));

                // A null result keeps the previous token, and HTTP failures propagate to the
                // caller.
                if (bearerToken!= null)
                {
                    BearerToken = bearerToken.access_token;
                    EventLog?.WriteEntry($"Token updated", EventLogEntryType.Information);
                }
                else
                    EventLog?.WriteEntry($"Token not updated", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Listens for one client at a time; the line "0x01" triggers an inbox rescan, and after a
        /// disconnect (or the end of the client's stream, which is all that Mono reports) it waits for
        /// the next client.
        /// </summary>
        private void StartPipeServer()
        {
            try
            {
                // Only one client can be connected at a time, and the server only reads.
                var server = new NamedPipeServerStream(Program.pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte);

                server.WaitForConnection();

                StreamReader sr = new StreamReader(server);
                while (true)
                {
                    if (server.IsConnected && !sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        if (line != null && line == "0x01")
                            LoadInbox();
                    }
                    else
                    {
                        server.Disconnect();
                        server.WaitForConnection();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the constructor starts the listener, so after this error pipe rescans stop
                // for this manager.
                ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
            }
        }
        private void LoadProcessing()
        {
            try
            {
                // One unreadable or malformed record ends the whole pass, so records after it are
                // not resumed until the next start.
                foreach (var file in Directory.GetFiles(ProcessPath))
                {
                    // Records hold each part's IsUploaded flag, so only unfinished parts are
                    // queued again.
                    var uploadFile = JsonConvert.DeserializeObject<UploadFile>(File.ReadAllText(file));
                    EnqueueFileForUpload(uploadFile);
                }
            }
            catch (Exception e)
            {
                ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
            }
        }
        private void EnqueueFileForUpload(UploadFile uploadFile)
        {
            FileUploadAdded?.Invoke(this, new FileUploadAddedEventArgs(uploadFile));

            // All is true for a job with no parts, so such a job goes straight to commit.
            if (uploadFile.UploadFileParts.All(b => b.IsUploaded))
            {
                ThreadPool.QueueUserWorkItem(o => CommitFile(uploadFile));
                return;
            }

            // Parallel.ForEach only queues the parts. ProcessBlock runs on pool threads, within
            // the cap set in the constructor.
            Parallel.ForEach(uploadFile.UploadFileParts.Where(b => !b.IsUploaded), b => { ThreadPool.QueueUserWorkItem(o => ProcessBlock(b)); });
        }

        public void LoadInbox()
        {
            try
            {
                // The token is refreshed before each scan; if the refresh fails, the whole scan is
                // skipped and the failure is reported.
                lock (LockObj)
                    UpdateBearerToken();

                var fileNames = Directory.GetFiles(InboxPath);

                // Gets an entry for each record read, including one left in the inbox after a
                // failed write.
                var sourcePaths = new string[fileNames.Length];
                for (var index = 0; index < fileNames.Length; index++)
                {
                    var file = fileNames[index];
                    var uploadFile = JsonConvert.DeserializeObject<UploadFile>(File.ReadAllText(file));
                    sourcePaths[index] = uploadFile.FileLocation;
                    uploadFile.BuildParts();
                    // A job that is already cancelled gets no processing record but is still
                    // queued and removed from the inbox; ProcessBlock and CommitFile then skip it.
                    if (!uploadFile.CancellationToken.IsCancellationRequested)
                        lock (LockObj)
                            try
                            {
                                File.WriteAllText(Path.Combine(ProcessPath, $"{uploadFile.Id}.json"), JsonConvert.SerializeObject(uploadFile));
                            }
                            catch (Exception e)
                            {
                                EventLog?.WriteEntry("Error writing initial progress file: " + Path.Combine(ProcessPath, $"{uploadFile.Id}.json") + "\n" + e.Message + "\n" + e.StackTrace, EventLogEntryType.Error);
                                // The job stays in the inbox for the next scan.
                                continue;
                            }

                    EnqueueFileForUpload(uploadFile);
                    File.Delete(Path.Combine(InboxPath, $"{uploadFile.Id}.json"));
                }

                if (FileUploadStarted != null && sourcePaths.Length != 0)
                    FileUploadStarted(this, new FileUploadStartedEventArgs(sourcePaths));
            }
            catch (Exception e)
            {
                ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
            }
        }

        public void CancelUpload(UploadFile uploadFile)
        {
            // Locking the job keeps its cancellation and the removal of its processing record
            // together. The inbox copy and the server copy are removed afterwards, the server copy
            // on a background task.
            lock (uploadFile)
            {
                uploadFile.TokenSource.Cancel();
                File.Delete(Path.Combine(ProcessPath, $"{uploadFile.Id}.json"));
            }

            File.Delete(Path.Combine(InboxPath, $"{uploadFile.Id}.json"));

            DeleteFileFromServer(uploadFile);
        }

        private void ProcessBlock(UploadFilePart uploadFilePart)
        {
            // A part already done, or one whose job is cancelled, is dropped here; this is how
            // cancellation stops parts still waiting in the pool.
            if (uploadFilePart.IsUploaded || uploadFilePart.UploadFile.CancellationToken.IsCancellationRequested)
                return;

            // The buffer is sized to the part's byte range and reused in place for the encrypted
            // bytes.
            var bufferFile = new byte[uploadFilePart.GetBlockSize()];
            try
            {
                // The shared lock serialises block reads across all parts and jobs.
                lock (LockObj)
                    FileManager.ReadFileBlock(ref bufferFile, uploadFilePart.UploadFile.FileLocation, uploadFilePart.FileByteOffset);

                if (uploadFilePart.IsEncryptionEnabled)
                    FileManager.EncryptBlock(ref bufferFile, ref bufferFile, uploadFilePart.Key, uploadFilePart.PartCtrInitValue,
                                          uploadFilePart.UploadFile.FileCtrInitValue, uploadFilePart.OriginalSize, uploadFilePart.IsLastPart);

                // Up to three attempts; an Unauthorized result refreshes the token before the next
                // attempt, and a part that failed all three is requeued below.
                var uploadResponse = UploadResponse.Error;
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    uploadResponse = UploadBlock(uploadFilePart, bufferFile);
                    // Example: Unauthorized, then Unauthorized, then Success uploads the part
                    // after two token refreshes; three Error results throw below.
                    if (uploadResponse == UploadResponse.Success || uploadResponse == UploadResponse.Cancelled)
                        break;
                    if (uploadResponse == UploadResponse.Unauthorized)
                        lock (LockObj)
                            UpdateBearerToken();
                }
                if (uploadResponse != UploadResponse.Success && uploadResponse != UploadResponse.Cancelled)
                    throw new WebException($"Part {uploadFilePart.Id} of {uploadFilePart.UploadFile.Id} failed: {uploadResponse}");
                // A Cancelled result also reaches this point, so the part is marked done and
                // counted, but its progress record is not written.
                uploadFilePart.IsUploaded = true;
                // Interlocked.Increment gives each part of a job its own count: with 3 parts, the
                // increments return 1, 2 and 3 in some order.
                var uploadedParts = Interlocked.Increment(ref uploadFilePart.UploadFile.counter);

                if (!uploadFilePart.UploadFile.CancellationToken.IsCancellationRequested)
                    lock (LockObj)
                        FileManager.WriteProgressFile(uploadFilePart, ProcessPath);

                FileUploadProgress?.Invoke(this, new FileUploadProgressEventArgs(uploadFilePart.UploadFile, uploadedParts));

                var numberOfParts = uploadFilePart.UploadFile.NumberOfParts;

                // A file is committed once, by the part whose own increment reaches the part count
                // (read again, the field could show the full count to two parts).
                if (numberOfParts == 1 || numberOfParts == uploadedParts) CommitFile(uploadFilePart.UploadFile);
            }
            catch (FileNotFoundException)
            {
                // Both missing-file cases share the lock on _missingFiles, so parallel parts of
                // one job cancel it only once.
                lock (_missingFiles)
                    HandleFileNotFound(uploadFilePart.UploadFile);
            }
            catch (DirectoryNotFoundException)
            {
                lock (_missingFiles)
                    HandleFileNotFound(uploadFilePart.UploadFile);
            }

            catch (Exception e)
            {
                // Any other failure is reported, and the part is requeued after 500 ms with no
                // limit on requeues. This includes the WebException after three attempts and a
                // failed token refresh.
                ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
                Thread.Sleep(500);
                ThreadPool.QueueUserWorkItem(o => ProcessBlock(uploadFilePart));
            }
            finally
            {
                bufferFile = null;
            }
        }

        /// <summary>
        /// Ids of jobs already handled as missing. Entries are never removed, and callers lock the
        /// list itself.
        /// </summary>
        readonly List<Guid> _missingFiles = new List<Guid>();
        private void HandleFileNotFound(UploadFile uploadFile)
        {
            if (_missingFiles.Contains(uploadFile.Id))
                return;

            _missingFiles.Add(uploadFile.Id);
            // CancelUpload runs before the event, so handlers see a cancelled job whose local
            // records are deleted.
            CancelUpload(uploadFile);
            FileNotFound?.Invoke(this, new FileNotFoundEventArgs(uploadFile));
        }

        private void DeleteFileFromServer(UploadFile uploadFile)
        {
            // The DELETE request runs on its own task with the token current at that moment, and
            // its failures are only reported.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var client = new WebClient() { BaseAddress = ApiUrl })
                    {
                        client.Headers.Add("Authorization", "Bearer " + BearerToken);
                        client.UploadString($"Files/{uploadFile.Id}", "DELETE", string.Empty);
                    }
                }
                catch (Exception e)
                {
                    ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
                }
            });
        }

        private void CommitFile(UploadFile uploadFile)
        {
            // A cancelled job is never committed.
            if (uploadFile.CancellationToken.IsCancellationRequested)
                return;
            using (var client = new WebClient { BaseAddress = ApiUrl })
            {
                try
                {
                    client.Headers.Add("Authorization", "Bearer " + BearerToken);
                    // The commit is a PUT with an empty body and the part count; on success the
                    // processing record is deleted, so the job is not resumed again.
                    client.UploadString($"CloudFileParts/{uploadFile.Id}?cloudFileParts={uploadFile.NumberOfParts}", "PUT", string.Empty);
                    File.Delete(Path.Combine(ProcessPath, $"{uploadFile.Id}.json"));
                    FileUploadCompleted?.Invoke(this, new FileUploadCompletedEventArgs(uploadFile));
                }
                catch (Exception e)
                {
                    // On failure the processing record stays with every part marked uploaded, so
                    // the next start's LoadProcessing queues the commit again.
                    ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(e));
                }
            }
        }

        private UploadResponse UploadBlock(UploadFilePart uploadFilePart, byte[] blobBlock)
        {
            if (uploadFilePart.UploadFile.CancellationToken.IsCancellationRequested)
                return UploadResponse.Cancelled;

            using (var client = new WebClient { BaseAddress = ApiUrl })
            {
                try
                {
                    client.Headers.Add("Authorization", "Bearer " + BearerToken);
                    // UploadData posts the bytes to the file's part address, naming the part by
                    // its Id.
                    var response = client.UploadData($"CloudFileParts/{uploadFilePart.UploadFile.Id}?" +
                                                     $"cloudFilePartNumber={uploadFilePart.Id}", blobBlock);

                    var cloudFilePartResponse = JsonConvert.DeserializeObject<CloudFilePartResponse>(Encoding.Default.GetString(response));
                    // The reply must echo this job's Id and this part's number; anything else,
                    // including a null body, counts as Error and is retried. A CloudFileID that is
                    // not a GUID throws and lands in the general catch as Error.
                    if (cloudFilePartResponse == null ||
                        !Guid.Parse(cloudFilePartResponse.CloudFileID).Equals(uploadFilePart.UploadFile.Id) ||
                        cloudFilePartResponse.CloudFilePartNumber != uploadFilePart.Id)
                        return UploadResponse.Error;
                    return UploadResponse.Success;
                }
                catch (WebException e)
                {
                    // Only an HTTP 401 maps to Unauthorized; other protocol errors, timeouts and
                    // connection failures are Error.
                    if (e.Status == WebExceptionStatus.ProtocolError)
                    {
                        if (e.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            lock (LockObj)
                                EventLog?.WriteEntry("Token invalid, trying to refresh..", EventLogEntryType.Information);
                            return UploadResponse.Unauthorized;
                        }
                    }

                    return UploadResponse.Error;
                }
                catch (Exception e)
                {
                    lock (LockObj)
                        EventLog?.WriteEntry("Error uploading block:\n " + e.Message + "\n\n" + e.StackTrace, EventLogEntryType.Error);
                    return UploadResponse.Error;
                }
            }
        }
    }
}
