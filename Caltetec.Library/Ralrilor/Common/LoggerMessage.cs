using System;
using System.Diagnostics;

namespace Ralrilor.Common
{
    public class LoggerMessage
    {
        /// <summary>
        /// Исключение. Если исключения не было - будет возвращено null
        /// </summary>
        public readonly Exception LogException;

        /// <summary>
        /// Короткое сообщение. Если к моменту вызова этого свойства не было сформировано сообщение - будет возвращена пустая строка  "".
        /// </summary>
        public readonly string ExceptionMessage;

        /// <summary>
        /// Возвращает тип сообщения в логгер
        /// </summary>
        public readonly EventLogEntryType TypeLogMessage;

        /// <summary>
        /// With no explicit type, the message is logged as Information and LogException stays null.
        /// </summary>
        public LoggerMessage(string Message)
        {            
            this.ExceptionMessage = Message;            
            this.TypeLogMessage = EventLogEntryType.Information;
        }

        public LoggerMessage(EventLogEntryType messageLogType, string Message)
        {
            this.ExceptionMessage = Message;
            this.TypeLogMessage = messageLogType;
        }

        /// <summary>
        /// ExceptionMessage is left null here, not an empty string, and the type is always Error.
        /// </summary>
        public LoggerMessage(Exception exception)
        {
            this.LogException = exception;
            this.TypeLogMessage = EventLogEntryType.Error;
        }

        /// <summary>
        /// Action is stored as ExceptionMessage, so the caller's description travels with the
        /// exception, typed as Error.
        /// </summary>
        public LoggerMessage(string Action, Exception exception)
        {
            this.LogException = exception;
            this.TypeLogMessage = EventLogEntryType.Error;
            this.ExceptionMessage = Action;
        }

        
    }
}
