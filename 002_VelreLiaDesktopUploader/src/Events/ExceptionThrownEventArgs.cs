/*
 * Carries the exception that the upload manager reports through its ExceptionThrown event, from
 * pipe, inbox, block, commit and delete failures.
 */
using System;


namespace VelreLia.Desktop.Uploader.Events
{
    public delegate void ExceptionThrownEvent(object sender, ExceptionThrownEventArgs e);

    public class ExceptionThrownEventArgs : EventArgs
    {
        private readonly Exception _exception;

        public Exception Exception => _exception;

        public ExceptionThrownEventArgs(Exception exception)
        {
            _exception = exception;
        }
    }
}
