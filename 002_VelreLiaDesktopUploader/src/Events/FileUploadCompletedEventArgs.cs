/*
 * Carries the upload job the server accepted as complete, raised only after the commit request
 * succeeded and its processing record was deleted.
 */
using VelreLia.Desktop.Uploader.Model;
using System;

namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void FileUploadCompletedEvent(object source, FileUploadCompletedEventArgs e);

    public class FileUploadCompletedEventArgs : EventArgs
    {
        private readonly UploadFile _file;         

        public FileUploadCompletedEventArgs(UploadFile file)
        {
            _file = file;            
        }

        public UploadFile UploadFile => _file;
    }
}
