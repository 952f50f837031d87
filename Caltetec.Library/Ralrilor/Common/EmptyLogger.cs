/*
 * Discards every formatted record; the default logging instance uses it.
 */
using System.Diagnostics;

namespace Ralrilor.Common
{
    public class EmptyLogger : LoggerBase
    {
        protected override void WriteMessageToLog(EventLogEntryType eventType, string message)
        {
        }
    }
}
