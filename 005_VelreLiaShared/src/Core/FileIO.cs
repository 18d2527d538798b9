/*
 * Offers file-system helpers through one lazily created shared instance: turning a stream's whole
 * content into uppercase hex text, emptying the user's Internet cache folder, and picking a
 * writable data folder in which to create a subfolder. The cache and folder helpers report through
 * Logger under the Outlook add-in source instead of throwing.
 */
using System.Diagnostics;
using System;
using System.IO;

namespace VelreLia.Shared.Core
{
    public sealed class FileIO
    {
        /// <summary>
        /// Volatile so that other threads see the fully built object once the double-checked lock
        /// in Instance has set it.
        /// </summary>
        private static volatile FileIO instance = null;
        private static object syncRoot = new Object();

        private FileIO() { }

        public static FileIO Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new FileIO();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Reads the stream to its end in chunks of size bytes, then rewinds it, so the stream must
        /// allow setting Position; a size of 0 reads nothing and returns an empty string.
        /// </summary>
        public string GetStreamSignature(Stream blockData, int size)
        {

            byte[] block = new byte[size];
            using (var buf = new MemoryStream())
            {
                int bytesRead = -1;
                // Read may return fewer bytes than asked for, so only bytesRead bytes of each
                // chunk are copied.
                while ((bytesRead = blockData.Read(block, 0, block.Length)) > 0)
                    buf.Write(block, 0, bytesRead);

                // blockData allways has to be reset to position 0
                blockData.Position = 0;
                
                var sb = new System.Text.StringBuilder();
                // Two hex digits per byte, e.g. the bytes 0x0A, 0xFF become "0aff" and then "0AFF"
                // after ToUpper.
                foreach (byte b in buf.ToArray())
                    sb.Append(b.ToString("x2"));

                return sb.ToString().ToUpper();
            }
        }

        /// <summary>
        /// A failed deletion logs warning 2003 and stops only its own loop; other exceptions are
        /// swallowed.
        /// </summary>
        public void ClearInternetCache()
        {
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            FileAttributes attributes = di.Attributes;
            // The folder's original attributes are put back at the end.
            di.Attributes = FileAttributes.Normal;

            // The attribute change above sits outside this try, so if it fails the exception
            // reaches the caller and nothing is deleted.
            try
            {
                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                        Logger.Instance.LogEvent(SourceApplication.OutlookAddIn, "Unable to clear cache files", EventLogEntryType.Warning, 2003);
                        // Stops at the first file that can't be deleted; the remaining files stay
                        // and the directory loop still runs.
                        break;
                    }
                }

                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    try
                    {
                        dir.Delete(true);
                    }
                    catch
                    {
                        Logger.Instance.LogEvent(SourceApplication.OutlookAddIn, "Unable to clear cache files", EventLogEntryType.Warning, 2003);
                        break;
                    }
                }
                // Written even when a loop stopped early, because those breaks raise nothing.
                Logger.Instance.LogEvent(SourceApplication.OutlookAddIn,
                "Internet-Cache cleared",
                EventLogEntryType.Information, 1005);
            }
            catch
            {
            }
            finally
            {
                di.Attributes = attributes;
            }
        }

        /// <summary>
        /// Uses the first of local, roaming, machine-wide and profile folders the current user may
        /// write to; with Local not writable but Roaming writable, the result is Roaming joined
        /// with folder. If none qualify, the bare folder name comes back as a relative path.
        /// </summary>
        public string GetAccessibleAppDataFolder(string folder)
        {
            string dirPath = string.Empty;

            DirectoryInfo[] dirs = { 
                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)),    //'C:\Users\{User}\AppData\Local' w7 - or redirected to '{user}\AppData\Local'
                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)),         //'C:\Users\{User}\AppData\Roaming' w7 - or redirected to '{user}\AppData\Roaming'
                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)),   //'C:\ProgramData' w7
                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) };           //'C:\Users\{User}' w7

            foreach (DirectoryInfo d in dirs)
            {
                if (CurrentUserSecurity.Instance.HasAccess(d, System.Security.AccessControl.FileSystemRights.Write))
                {
                    dirPath = d.ToString();
                    break;
                }
            }

            string path = Path.Combine(dirPath, folder);

            try
            {
                // Succeeds silently if the folder exists; access and IO errors are only logged,
                // and the path is returned regardless.
                Directory.CreateDirectory(path);

                Logger.Instance.LogEvent(SourceApplication.OutlookAddIn,
                            string.Format("Created LocalAppDataFolder: {0}", folder),
                            EventLogEntryType.Information, 1004); // eventId 1004  - General Info
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Instance.LogEvent(SourceApplication.OutlookAddIn,
                            ex.Message,
                            EventLogEntryType.Information, 1004); // eventId 1004  - General Info
            }
            catch (IOException ex)
            {
                Logger.Instance.LogEvent(SourceApplication.OutlookAddIn,
                            ex.Message,
                            EventLogEntryType.Information, 1004); // eventId 1004  - General Info
            }

            return path;
        }

    }
}
