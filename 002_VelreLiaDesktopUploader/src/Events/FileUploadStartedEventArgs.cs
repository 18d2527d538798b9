/*
 * Carries the source paths of the jobs read in one inbox scan, in the order they were read; it is
 * raised only when the scan found at least one job.
 */
using System;

namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void FileUploadStartedEvent(object source, FileUploadStartedEventArgs e);

    public class FileUploadStartedEventArgs : EventArgs
    {
        private readonly string[] _uploadFiles;

        public FileUploadStartedEventArgs(string[] uploadFiles)
        {
            _uploadFiles = uploadFiles;             
        }

        public string[] UploadFiles => _uploadFiles;
    }
}
