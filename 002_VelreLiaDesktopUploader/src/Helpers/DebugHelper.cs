/*
 * Registers local files with the server and hands them to the uploader through its inbox folder.
 * Each file gets a fresh GUID tag, its Base64 name, its size and its part count, and all of them
 * go out in one AttachmentsSendOp request. The tags in the response map each returned file back to
 * its local path. The returned files are written as JSON into LocalApplicationData\VelreLia\Inbox,
 * the folder the upload manager scans when no other cache location is set. The first download
 * slot's URL is then opened with the shell.
 */
using VelreLia.Desktop.Uploader.Model;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;


namespace VelreLia.Desktop.Uploader.Helpers
{
    public static class DebugHelper
    {
        public static void PrepareFilesForUpload(string[] files, string ApiUrl, string ClientID, string ClientKey)
        {
            var inboxFilesGuids = new Dictionary<Guid, string>();
            var attachmentsSendOpRequest = new AttachmentsSendOpRequest()
            {
                RecipientSlots = 1,
                UserName = $"{Environment.UserDomainName}\\{Environment.UserName}",
                RecipientEmailAddresses = null,
                Subject = "testsubject"
            };

            var salt = Encoding.ASCII.GetBytes("dsdsdlksjdksjd");
            var serverKey = new Rfc2898DeriveBytes("aaaaaa", salt, 3000).GetBytes(32);

            foreach (var fileLocation in files)
            {
                var fileInfo = new FileInfo(fileLocation);
                // The GUID is both the request's Filetag and the dictionary key, so the server's
                // echo of the tag finds the local path.
                var guid = Guid.NewGuid();
                attachmentsSendOpRequest.Files.Add(new AttachmentsSendOpRequestFile()
                {
                    FileName = ConvertString.Instance.EncodeTo64UTF8(fileInfo.Name),
                    Filetag = guid.ToString(),
                    ByteValue = "",
                    FileSize = fileInfo.Length,
                    ContentType = "application/octet-stream",
                    NumberOfParts = CalcNumberOfChunks(fileInfo.Length)
                });
                inboxFilesGuids.Add(guid, fileLocation);
            }

            var webClient = new WebApiClient(ApiUrl, ClientID, ClientKey);

            var response = webClient.SendRequest<AttachmentsSendOpResponse>("AttachmentsSendOp", HttpMethod.Post, attachmentsSendOpRequest);
            foreach (var fileRequest in response.Files)
            {
                var guid = Guid.Parse(fileRequest.Filetag);
                // A tag the request did not send leaves fullFilePath null, and that file's
                // FileLocation becomes null; a tag that is not a GUID makes Guid.Parse throw.
                inboxFilesGuids.TryGetValue(guid, out var fullFilePath);
                fileRequest.FileLocation = fullFilePath;
            }

            // A failed write stops at that file, and files written before it stay in the inbox.
            if (!WriteToUploaderInbox(response.Files))
                throw new IOException("The files could not be queued in the uploader's inbox.");
            // First throws if the response has no download slot.
            Process.Start(response.DownloadSlots.First().SlotURL);
        }

        /// <summary>
        /// Rounds up: a file holding two and a half parts' worth of bytes needs 3 parts, and an
        /// empty file needs 0.
        /// </summary>
        public static int CalcNumberOfChunks(long fileSize)
        {
            return Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fileSize) / Convert.ToDouble(UploadFile.PartSize)));
        }

        public static bool WriteToUploaderInbox(ICollection<AttachmentsSendOpRequestFile> files)
        {
            var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreLia");

            foreach (var file in files)
            {
                try
                {
                    var inBoxPath = Path.Combine(appData, "Inbox");
                    if (!Directory.Exists(inBoxPath))
                        Directory.CreateDirectory(inBoxPath);
                    // Each job is saved as {Id}.json, so a second file with the same Id overwrites
                    // the first.
                    File.WriteAllText(Path.Combine(inBoxPath, $"{file.Id}.json"), file.ToJson());
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
