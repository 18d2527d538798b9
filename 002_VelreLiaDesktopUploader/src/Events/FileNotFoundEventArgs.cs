/*
 * Carries the upload job whose source file or folder vanished during upload; the upload manager
 * raises it once per job, after cancelling that job.
 */
using VelreLia.Desktop.Uploader.Model;
using System;

namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void FileNotFoundEvent(object source, FileNotFoundEventArgs e);

    public class FileNotFoundEventArgs : EventArgs
    {
        private readonly UploadFile _UploadFile;

        public FileNotFoundEventArgs(UploadFile uploadFile)
        {
            _UploadFile = uploadFile;
        }

        public UploadFile UploadFile => _UploadFile;
    }
}
