/*
 * Writes each formatted record to the Windows Application event log with fixed event ID 234, under
 * a source named after the assembly; the source is created on first use if it does not exist yet.
 */
using System;
using System.Diagnostics;
using System.Reflection;
namespace Ralrilor.Common
{
    public class EventViewerLogger : LoggerBase
    {
        /// <summary>
        /// At Normal (2), only Error (1) and Warning (2) entries pass the base filter; Information
        /// (4) is dropped.
        /// </summary>
        public EventViewerLogger(Assembly assembly)
            : base(LevelDebug.Normal, assembly)
        {
        }

        public EventViewerLogger(LevelDebug level, Assembly assembly)
            : base(level, assembly)
        {
        }
        protected override void WriteMessageToLog(EventLogEntryType eventType, string message)
        {
            // Any failure, whether creating the source or writing the entry, is swallowed here.
            try
            {
                // create event log
                string source = _appName;
                string logName = "Application";
                int eventID = 234;
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logName);
                }
                EventLog.WriteEntry(source, message, eventType, eventID);
            }
            catch (Exception)
            {
            }
        }
    }
}
