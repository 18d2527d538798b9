using Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics;
using System.Windows.Threading;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Events
{
    /// <summary>
    /// Runs changes that concern a mail item on the add-in's own thread (the thread that made it at
    /// start), where Outlook's objects may be touched.
    /// </summary>
    public class OutlookItemEvents
    {
        private readonly Dispatcher _dispatcher;
        private readonly AddinModule _module;

        public OutlookItemEvents(AddinModule module)
        {
            _module = module;
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once on the add-in's thread, otherwise waits for that thread to run
        /// it. A failure is logged with the mail it was for.
        /// </summary>
        public void RunInAdxContext(MailItem mailItem, Action action)
        {
            try
            {
                if (_dispatcher.CheckAccess())
                    action();
                else
                    _dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                _module.EventLog?.WriteEntry($"Error running a change for mail {mailItem?.EntryID}: \n {ex.Message}\n {ex.StackTrace}", EventLogEntryType.Error);
            }
        }
    }
}
