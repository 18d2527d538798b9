using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using VelreLia.Shared.Net.ModelAPI;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class AttachmentsHelper
    {
        /// <summary>
        /// The user property in which the send keeps, as JSON, the list of files it sent with the
        /// mail.
        /// </summary>
        public const string SentFilesProperty = "SentFiles";

        /// <summary>
        /// The files the add-in sent with the mail, read back from the user property the send
        /// keeps them in; null when the mail holds none or the list can't be read. With
        /// existingOnly, files no longer on disk are left out.
        /// </summary>
        public static List<AttachmentsSendOpRequestFile> GetFileList(MailItem mailItem, bool existingOnly)
        {
            UserProperties uprops = null;
            UserProperty uprop = null;
            try
            {
                uprops = mailItem.UserProperties;
                uprop = uprops[SentFilesProperty];
                if (!(uprop?.Value is string json) || json.Length == 0)
                    return null;
                var files = JsonConvert.DeserializeObject<List<AttachmentsSendOpRequestFile>>(json);
                if (existingOnly)
                    files?.RemoveAll(f => !File.Exists(f.FileLocation));
                return files?.Count > 0 ? files : null;
            }
            catch (Exception ex)
            {
                AddinModule.CurrentInstance?.EventLog?.WriteEntry($"Error reading the sent files: \n {ex.Message}", EventLogEntryType.Error);
                return null;
            }
            finally
            {
                if (uprop != null)
                    Marshal.ReleaseComObject(uprop);
                if (uprops != null)
                    Marshal.ReleaseComObject(uprops);
            }
        }

        /// <summary>
        /// Saves the attachment under its display name in a new folder of the temp folder and
        /// returns the file's path; the caller deletes the file.
        /// </summary>
        public static string SaveAsTempFile(this Attachment attachment)
        {
            string name = string.Concat((attachment.DisplayName ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name.Length > 0 ? name : "attachment");
            attachment.SaveAsFile(path);
            return path;
        }
    }
}
