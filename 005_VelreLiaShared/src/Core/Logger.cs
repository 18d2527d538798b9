/*
 * Writes entries to the Windows Application event log through one lazily created shared instance,
 * registering the event source on first use. Only security exceptions, such as lacking rights to
 * query or create the source, are swallowed; any other failure reaches the caller.
 */
using System;
using System.Diagnostics;

namespace VelreLia.Shared.Core
{
    // Vista OS Security needs administrative rights to writes to Event log
    public sealed class Logger
    {
        private static volatile Logger instance = null;
        private static object syncRoot = new Object();
        
        private Logger () { }

        public static Logger Instance
        {
            get
            {
                // Checked without the lock for speed and again inside it so concurrent first calls
                // create just one instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Logger();
                    }
                }

                return instance;
            }
        }

        public void LogEvent(string sourceApplication, string logEvent, EventLogEntryType eventType, int eventID)
        {
            try
            {
                if (!EventLog.SourceExists(sourceApplication))   //Creates a new event source and registers it on the computer.
                    EventLog.CreateEventSource(sourceApplication, "Application");

                EventLog.WriteEntry(sourceApplication, logEvent, eventType, eventID);
            }
            catch (System.Security.SecurityException) { }
        }
    }
}
