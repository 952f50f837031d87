using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace Ralrilor.Common
{
    /// <summary>
    /// Formats a record and hands it to WriteMessageToLog when the record's type number does not
    /// exceed the debug level. Instance holds the shared logger.
    /// </summary>
    public abstract class LoggerBase
    {
        /// <summary>
        /// Compared as numbers with the record's type in AddRecord, so higher values let more
        /// records through.
        /// </summary>
        public enum LevelDebug
        {
            /// <summary>
            /// useful in windows services' exceptes and unexpected exceptions
            /// </summary>
            Short = 1,
            /// <summary>
            /// service start sequemce, far EventLogger
            /// </summary>
            Normal = 2,
            /// <summary>
            /// maximum log
            /// </summary>
            Full = 16,
        }

        protected string _debugLevelPath = @"SOFTWARE\RalriLor Technologies GmbH\DIGEST.preview for Outlook 2007 key Debug\";
        protected string _debugLevelKey = "Debug level";
        protected string _version = "unknown";
        protected string _appName = "unknown";


        /// <summary>
        /// FormMessage always passes five values: the time with a tab and the action label, the
        /// message, the exception label, the exception details, and "ver" with the version as {4}.
        /// A template without {4} leaves the version out.
        /// </summary>
        private string _shortLogMessageFormat = "{0}{1}{2}{3}";
        private string _fullLogMessageFormat = "{0}{1}{2}{3}{4}";

        /// <summary>
        /// String.Format template for this Logger. Should look like: "{0} {1} {2} {3}" to print 
        /// 0 - date time stamp
        /// 1 - exception message
        /// 2 - "INFO" or "Exception" labels and respective colon
        /// 3 - full exception details
        /// </summary>
        protected string _messageFormat = "{0} {1} {2} {3}";

        protected LevelDebug _levelDebugging;
        private object _loggerSync = new object();
        protected abstract void WriteMessageToLog(EventLogEntryType eventType, string message);
        public string ShortMessageFormat
        {
            get { return _shortLogMessageFormat; }
        }

        public string FullMessageFormat
        {
            get { return _fullLogMessageFormat; }
        }

        /// <summary>
        /// The level comes from the registry; _appName and _version stay "unknown" because no
        /// assembly is given.
        /// </summary>
        public LoggerBase()
        {
            _levelDebugging = GetDebugLevel(_debugLevelPath, _debugLevelKey);
        }

        private void Initialize(Assembly assembly)
        {
            this._appName = assembly.GetName().Name;
            Version version = assembly.GetName().Version;
            this._version = version.ToString(4);
        }

        public LoggerBase(string debugLevelPath, string debugLevelKey, Assembly assembly)
        {
            Initialize(assembly);

            this._debugLevelPath = debugLevelPath;
            this._debugLevelKey = debugLevelKey;
            _levelDebugging = GetDebugLevel(_debugLevelPath, _debugLevelKey);
        }

        public LoggerBase(LevelDebug debugLevel, Assembly assembly)
        {
            Initialize(assembly);

            _levelDebugging = debugLevel;
        }

        public virtual LevelDebug LevelDebugging
        {
            get { return _levelDebugging; }
        }

        /// <summary>
        /// Starts as EmptyLogger, so Instance can be used before a real logger is set.
        /// </summary>
        private static LoggerBase _Instance = new EmptyLogger();

        /// <summary>
        /// Предоставляем доступ к единственному экземпляру Logger'а
        /// </summary>
        public static LoggerBase Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }


        /// <summary>
        /// записывает сообщение в логгер, используя формат по умолчанию        
        /// </summary>
        public void AddRecord(string message)
        {
            AddRecord(_messageFormat, new LoggerMessage(message));
        }

        /// <summary>
        /// записывает сообщение в логгер, используя формат по умолчанию        
        /// </summary>
        public void AddRecord(string message, params object[] args)
        {
            // message is itself a format template, so literal braces in it must be doubled.
            AddRecord(_messageFormat, new LoggerMessage(String.Format(message, args)));
        }

        /// <summary>
        /// записывает сообщение c указанным типом в логгер, используя формат по умолчанию        
        /// </summary>        
        public void AddRecord(string messageFormat, string message)
        {
            AddRecord(messageFormat, new LoggerMessage(message));
        }

        /// <summary>
        /// записывает сообщение в логу, используя формат по умолчанию
        /// </summary>        
        public void AddRecord(EventLogEntryType messageLogType, string message)
        {
            AddRecord(_messageFormat, new LoggerMessage(messageLogType, message));
        }

        /// <summary>
        /// Записывает сообщение об исключении в логгер, используя формат по умолчанию
        /// </summary>        
        public void AddRecord(Exception exception)
        {
            AddRecord(_messageFormat, new LoggerMessage(exception));
        }

        /// <summary>
        /// Записывает сообщение об исключении в логгер, используя формат по умолчанию        
        /// </summary>  
        public void AddRecord(string action, Exception exception)
        {
            AddRecord(_messageFormat, new LoggerMessage(action, exception));
        }

        /// <summary>
        /// получить уровень логирования из регистра
        /// </summary>        
        /// <returns>уровень логирования в виде Logger.LevelDebug</returns>
        public LevelDebug GetDebugLevel(string path, string regKey)
        {
            try
            {
                // A missing key or value makes the next line throw, which ends in the catch and
                // gives Short.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(path))
                {
                    string sVal = rKey.GetValue(regKey).ToString();
                    int iVal = Convert.ToInt32(sVal);

                    // Only 16 gives Full. Any other number, 2 included, gives Short, so Normal
                    // never comes from the registry.
                    if (iVal == 16)
                    {
                        return LevelDebug.Full;
                    }
                    else
                    {
                        return LevelDebug.Short;
                    }
                }
            }
            catch (Exception e)
            {
                // Reports the failure through this same logger before falling back to Short.
                AddRecord("Reading level debug from registry ", e);
                return LevelDebug.Short;
            };
        }

        /// <summary>
        /// parse message
        /// </summary>
        /// <param name="message"></param>
        private void ParseMessage(LoggerMessage message)
        {
            WriteMessageToLog(message.TypeLogMessage, this.FormMessage(message));
        }

        /// <summary>
        /// Формирует строку в определенном в едином формате из объекта LoggerMessage;
        /// </summary>
        /// <param name="message">Экземпляр LoggerMessage</param>
        /// <returns></returns>
        private string FormMessage(LoggerMessage message)
        {

            string action = "";
            string shortMessage = "";
            string labelExceptionMessage = "";
            string fullMessage = "";
            string ver = "ver " + this._version;

            if (message.LogException != null)
            {
                fullMessage = message.LogException.ToString();
            }

            if (!String.IsNullOrEmpty(message.ExceptionMessage))
            {
                shortMessage = message.ExceptionMessage;
            }

            // The labels appear only when both an exception and a message are present.
            if (message.LogException != null && !String.IsNullOrEmpty(message.ExceptionMessage))
            {
                action = "Action: ";
                labelExceptionMessage = "Exception: ";
            }

            // A record with neither throws; AddRecord catches that, so the record is dropped.
            if (message.LogException == null && String.IsNullOrEmpty(message.ExceptionMessage))
            {
                throw new Exception("no message to write into log");
            }
            
            // Reads _messageFormat, which AddRecord has set to the template of this call.
            return String.Format(_messageFormat, DateTime.Now.ToString() + "\t" + action, shortMessage, labelExceptionMessage, fullMessage,ver);
        }

        /// <summary>
        /// Основной метод LoggerBase        
        /// </summary>            
        public void AddRecord(string messageFormat, LoggerMessage message)
        {
            lock (_loggerSync)
            {
                // The template is swapped into the field for one record and restored under the
                // lock, so concurrent calls never see each other's template.
                String oldMessageFormat = _messageFormat;
                this._messageFormat = messageFormat;
                
                // Every exception, including a bad template or a failed write, is swallowed so
                // logging never breaks the caller; because of that the restore below always runs.
                try
                {
                    // Records whose type number is above the level are skipped.
                    if ((int)message.TypeLogMessage <= (int)this._levelDebugging)
                    {
                        this.ParseMessage(message);
                    }
                }
                catch
                {
                    //Ну никак нельзя не оставить пустого catch блока т.к. вызов этого метода может находится по пути
                    //выполнения критичных операций и особенно хочеться, что бы TryFinally экземпляра
                    //Logger был выполнен до конца даже в случае проблемы с лог-файлом.
                }
                //Восстанавливаем формат сообщения
                this._messageFormat = oldMessageFormat;
            }

        }
    }
}
