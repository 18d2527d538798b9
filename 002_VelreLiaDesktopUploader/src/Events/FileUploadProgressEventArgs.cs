/*
 * Carries an upload job with the number of its parts finished so far, taken from an atomic
 * increment, so each event for one job sees a different count.
 */
using VelreLia.Desktop.Uploader.Model;
using System;

namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void FileUploadProgressEvent(object source, FileUploadProgressEventArgs e);

    public class FileUploadProgressEventArgs : EventArgs
    {
        private readonly UploadFile _file;
        private readonly int _uploaded;

        public FileUploadProgressEventArgs(UploadFile file, int uploadedParts)
        {
            this._file = file;
            this._uploaded = uploadedParts;
        }

        public int UploadedParts => _uploaded;
        public UploadFile UploadFile => _file;
    }
}
