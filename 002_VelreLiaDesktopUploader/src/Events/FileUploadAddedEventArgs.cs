/*
 * Carries an upload job as the upload manager queues it, including resumed jobs, raised before its
 * parts or commit go to the thread pool.
 */
using VelreLia.Desktop.Uploader.Model;
using System;

namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void FileUploadAddedEvent(object source, FileUploadAddedEventArgs e);

    public class FileUploadAddedEventArgs : EventArgs
    {
        private readonly UploadFile _file;

        public FileUploadAddedEventArgs(UploadFile file)
        {
            _file = file;             
        }

        public UploadFile UploadFile => _file;
    }
}
