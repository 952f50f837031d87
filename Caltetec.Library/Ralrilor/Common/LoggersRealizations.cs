/*
 * Provides two LoggerBase back ends that receive records already formatted and filtered by level:
 * SystemEventLogger hands each one to a Windows EventLog bound to a source, and FileLogger appends
 * it as UTF-8 text to a file. After every file write, FileLogger compares the file's length with
 * MaxLogSize and, when the file is larger, passes the path and the cap to a ProcessLogDelegate.
 * MethodsOverLog supplies two such delegates: CropLog keeps only the newest bytes, while
 * ArchivingLog gzips the oldest chunks into side files and keeps the rest. FileLogger constructors
 * set the file path before writing their caption records, because every write needs it.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.IO.Compression;
using Ralrilor.Digest;

namespace Ralrilor.Common
{
    #region SystemLogger in Windows EventLog
    public class SystemEventLogger : LoggerBase
    {
        private EventLog eventLog;

        public SystemEventLogger(System.Reflection.Assembly assembly, LevelDebug levelDebug)
            : base(levelDebug, assembly)
        {
            RegisterSource(_appName, "Application");
        }

        public SystemEventLogger(System.Reflection.Assembly assembly, string Source, string LogName, LevelDebug levelDebug)
            : base(levelDebug, assembly)
        {
            RegisterSource(Source, LogName);
        }

        /// <summary>
        /// The source is deleted and re-created only when AmIAnAdmin is true and the source already
        /// exists but is registered to a different log; otherwise the registration is left as it
        /// is.
        /// </summary>
        private void RegisterSource(string Source, string LogName)
        {
            if (SystemTools.Instance.AmIAnAdmin &&
                EventLog.SourceExists(Source) &&
                EventLog.LogNameFromSourceName(Source, ".") != LogName)
            {
                EventLog.DeleteEventSource(Source);
                EventLog.CreateEventSource(Source, LogName);
            }
            this.eventLog = new EventLog(LogName);
            eventLog.Source = Source;
        }

        /// <summary>
        /// No local catch: any exception thrown here is absorbed by the catch in
        /// LoggerBase.AddRecord.
        /// </summary>
        protected override void WriteMessageToLog(EventLogEntryType eventType, string message)
        {
            eventLog.WriteEntry(message, eventType);
        }
    }
    #endregion

    #region FileLogger in a file
    public class FileLogger : LoggerBase
    {
        /// <summary>
        /// Called with the log path and the cap, once the file has grown past the cap.
        /// </summary>
        public delegate void ProcessLogDelegate(string logFile, uint maxLogSize);

        private string _logFile;
        private uint _maxLogSize;
        private ProcessLogDelegate _processLog;
        /// <summary>
        /// Zero disables size processing; a new value takes effect on the next write.
        /// </summary>
        public uint MaxLogSize
        {
            get { return _maxLogSize; }
            set { _maxLogSize = value; }
        }

        private void InitLogger(string filename)
        {
            this._logFile = filename;
            FileUtilities.SetAllPermitionsToFile(_logFile);
            
        }

        /// <summary>
        /// Leaves _maxLogSize at 0, so this logger never crops or archives.
        /// </summary>
        public FileLogger(string logFile, LevelDebug levelDebug, System.Reflection.Assembly assembly)
            : base(levelDebug,assembly)
        {
            InitLogger(logFile);
            AddCaption(assembly);
            this._processLog = MethodsOverLog.CropLog;
        }

        public FileLogger(string logFile, uint maxLogSize, LevelDebug levelDebug, System.Reflection.Assembly assembly)
            : base(levelDebug,assembly)
        {
            InitLogger(logFile);
            this._maxLogSize = maxLogSize;
            AddCaption(assembly);
            this._processLog = MethodsOverLog.CropLog;
        }

        /// <summary>
        /// Lets the caller supply the size handler, for example MethodsOverLog.ArchivingLog instead
        /// of the default CropLog.
        /// </summary>
        public FileLogger(string logFile, uint maxLogSize, LevelDebug levelDebug, System.Reflection.Assembly assembly, ProcessLogDelegate logMethods)
            : base(levelDebug, assembly)
        {
            InitLogger(logFile);
            this._maxLogSize = maxLogSize;
            AddCaption(assembly);
            this._processLog = logMethods;
        }

        public FileLogger(System.Reflection.Assembly assembly)
            : base(LevelDebug.Full,assembly)
        {
            // The file is named after the entry assembly, not after the assembly argument; that
            // argument only feeds the version and the caption.
            String logFileName = Path.Combine(IOSync.TorrorixDataDirPath, System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".log");
            InitLogger(logFileName);
            this._maxLogSize = 50000;
            AddCaption(assembly);
            this._processLog = MethodsOverLog.CropLog;
        }

        /// <summary>
        /// The caption lines are Information records (4), so they reach the file only when the
        /// level is Full (16); at Short or Normal they are filtered out.
        /// </summary>
        private void AddCaption(System.Reflection.Assembly assembly)
        {
            AddRecord("---------------------------------------------------------");
            AddRecord("Log created. For assembly " + assembly.GetName().ToString());
            AddRecord("---------------------------------------------------------");
            AddRecord("Referenced assemblies information:" + Environment.NewLine + SystemInformationCollector.Instance.ReferensedAssembliesInfo);
            AddRecord("---------------------------------------------------------");
        }

        protected override void WriteMessageToLog(EventLogEntryType eventType, string message)
        {
            try
            {
                // Error records are framed between dashed lines so they stand out in the text
                // file.
                if (eventType == EventLogEntryType.Error)
                {
                    StringBuilder sb = new StringBuilder("---------------------------------------------------------");
                    sb.AppendLine(Environment.NewLine + message + Environment.NewLine);

                    sb.AppendLine("---------------------------------------------------------");

                    File.AppendAllText(_logFile, sb.ToString() + Environment.NewLine, Encoding.UTF8);
                }
                else
                {
                    File.AppendAllText(_logFile, message + Environment.NewLine, Encoding.UTF8);
                }

                // A cap of 0 means the file may grow without limit.
                if (_maxLogSize == 0)
                {
                    return;
                }

                // The size is checked after the append, so the file can briefly exceed the cap
                // until the delegate shrinks it.
                FileInfo logFileInfo = new FileInfo(_logFile);
                if (logFileInfo.Length > _maxLogSize)
                {
                    _processLog(_logFile, _maxLogSize);
                }
            }
            catch (Exception)
            {
            }
        }

        #region logMethods
        public static class MethodsOverLog
        {
            /// <summary>
            /// Example: with a 120000-byte file and a 50000-byte cap, the chunks at offsets 0 and
            /// 50000 go into two .gz files, and the file is rewritten with the last 20000 bytes.
            /// </summary>
            public static void ArchivingLog(string logFile, uint maxLogSize)
            {
                FileInfo logInfo = new FileInfo(logFile);
                long dataSize = logInfo.Length;
                long headPointer = 0;

                byte[] logData = new byte[logInfo.Length];
                logData = File.ReadAllBytes(logFile);
                if (logInfo.Length > maxLogSize)
                {
                    string[] logSeparator;
                    string[] logName;

                    // Loops until the part still kept is at most maxLogSize bytes; each pass
                    // archives the oldest part that remains.
                    while (dataSize > maxLogSize)
                    {
                        byte[] preFile = new byte[maxLogSize];
                        Array.Copy(logData, headPointer, preFile, 0, maxLogSize);
                        logSeparator = new string[] { logInfo.Extension };
                        // Splitting "app.log" on its extension ".log" leaves "app", which becomes
                        // the base of the archive name.
                        logName = logInfo.Name.Split(logSeparator, StringSplitOptions.RemoveEmptyEntries);
                        CompressFile(logFile, headPointer, maxLogSize, preFile, logName[0]);
                        headPointer += maxLogSize;
                        dataSize -= maxLogSize;
                    }
                    // The newest data, from headPointer to the end, becomes the new log content.
                    byte[] newFile = new byte[dataSize];
                    Array.Copy(logData, headPointer, newFile, 0, dataSize);
                    File.WriteAllBytes(logFile, newFile);
                }
            }

            private static void CompressFile(string path, long step, long size, byte[] archiveData, string fileName)
            {
                FileInfo fl = new FileInfo(path);
                // Hour, minute and millisecond form the stamp; the offset added to the name below
                // tells apart chunks written by the same call.
                string date = System.DateTime.Now.Hour.ToString() + "-" + System.DateTime.Now.Minute.ToString() + "-" + 
                    System.DateTime.Now.Millisecond.ToString();
                FileStream file = File.Create(Path.Combine(fl.DirectoryName, fileName + date + "-" + step.ToString() + fl.Extension + ".gz"));
                GZipStream compressionStream = new GZipStream(file, CompressionMode.Compress);

                // Disposing the GZipStream writes the gzip footer before the file stream is
                // closed.
                using (compressionStream)
                {
                    compressionStream.Write(archiveData, 0, archiveData.Length);
                }
                file.Close();
            }

            //просто очистка файла            
            public static void CropLog(string logFile, uint maxLogSize)
            {
                // Keeps only the last maxLogSize bytes. The cut is made by byte count, not at a
                // line break, so the first kept line may be partial.
                FileInfo logInfo = new FileInfo(logFile);

                if (logInfo.Length > maxLogSize)
                {
                    byte[] logData = File.ReadAllBytes(logFile);
                    byte[] newFile = new byte[maxLogSize];
                    // Example: for a 50120-byte file and a 50000-byte cap, copying starts at
                    // offset 120.
                    Array.Copy(logData, logData.Length - maxLogSize, newFile, 0, maxLogSize);
                    File.WriteAllBytes(logFile, newFile);
                }
            }
        }
        #endregion
    }
    #endregion
}
